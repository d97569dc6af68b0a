using System.Threading;
using System.Threading.Tasks;
using GLTFast;
using GLTFast.Logging;
using UnityEngine;

/// <summary>
/// A glTF asset that can keep the renderers it builds hidden, so a model is placed before it shows.
/// </summary>
public class VbGltfAsset : GltfAsset
{
	/// <summary>
	/// When set, every renderer of the loaded scene starts disabled.
	/// </summary>
	public bool disableRenderers;

	public override async Task<bool> Load(string gltfUrl, IDownloadProvider downloadProvider = null, IDeferAgent deferAgent = null,
		IMaterialGenerator materialGenerator = null, ICodeLogger logger = null, CancellationToken cancellationToken = default)
	{
		var success = await base.Load(gltfUrl, downloadProvider, deferAgent, materialGenerator, logger, cancellationToken);
		if (success && disableRenderers)
		{
			foreach (var renderer in GetComponentsInChildren<Renderer>(true))
				renderer.enabled = false;
		}
		return success;
	}
}
