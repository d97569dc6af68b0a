using GLTFast;
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

// Material export and import goes through glTFast which only supports two shaders
// so they're defined here and checked against during the loading process.
public static class MaterialExportImport
{
	private const string GLTFShaderPrefix = "Shader Graphs/glTF-";

	public const string MetallicRoughnessShaderName = GLTFShaderPrefix + "pbrMetallicRoughness";
	public const string SpecularGlossinessShaderName = GLTFShaderPrefix + "pbrSpecularGlossiness";

	private static Transform _importRoot;

	public static bool IsSupportedShader(string name)
	{
		return name == MetallicRoughnessShaderName || name == SpecularGlossinessShaderName;
	}

	public static async Task<Material> Import(string rootDirectory, string relativePath)
	{
		string path = Path.Combine(rootDirectory, relativePath);
		if (!FileUtilities.Exists(path))
		{
			return null;
		}
		
		try
		{
			// One inactive root holds every imported glTF object, so none of them render in the
			// scene.
			if (_importRoot == null)
			{
				var importObject = new GameObject("Imported Materials");
				importObject.SetActive(false);
				_importRoot = importObject.transform;
			}

			GameObject gltfObject = new GameObject(Path.GetFileNameWithoutExtension(relativePath));
			gltfObject.transform.SetParent(_importRoot, false);

			// Only way to get actual written materials, shader graph can't be created at runtime which blocks gltfutility
			VbGltfAsset gltfAsset = gltfObject.AddComponent<VbGltfAsset>();
			// The file is loaded into a live object because the glTF shader graphs can't be built
			// at runtime.
			bool success = await gltfAsset.Load(path);

			if (!success)
			{
				UnityEngine.Object.DestroyImmediate(gltfObject);
				return null;
			}

			// Only the first renderer's shared material is used; a file with no renderer counts as
			// a failed import.
			var renderer = gltfObject.GetComponentInChildren<Renderer>(true);
			if (renderer == null)
			{
				UnityEngine.Object.DestroyImmediate(gltfObject);
				return null;
			}

			// We can't delete the asset after we're done because it's all instantiated, so any form of asset deletion will
			// also destroy the instantiated materials, meaning we must keep it in memory forever.
			return renderer.sharedMaterial;
		}
		catch (Exception e)
		{
			// Exceptions are logged and turned into null, so callers only ever see a null material
			// on failure.
			Debug.LogException(e);
			return null;
		}
	}
}
