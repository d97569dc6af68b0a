using System.Collections;
using VALVIDEX.Utility;
using UnityEngine;

/// <summary>
/// This script is used for testing the normal mapped rendering pipeline.
/// Create a base object prefab with a cuboid mesh and a renderer with a normal shader and triplanar normal shader
/// with a texture on it.
/// You can then create variations with 0% height, 25% height, 75% height, and 100% (extruded 1m forward) height.
/// Then run the play mode script which will instantiate the prefab 16 times with each of the variations in each combination.
/// 
/// This shows exactly how the normal shader is rendered in any situation to check that the visuals are accurate.
/// </summary>
public class MaterialLibraryTestGrid : MonoBehaviour
{
	[field: SerializeField]
	public GameObject Prefab { get; private set; }

	[field: SerializeField]
	public Vector2 Padding { get; private set; }

	private int _generation = 0;

	public void RegenerateGrid()
	{
		DestroyChildren();
		// Bumping the generation makes load callbacks from an earlier run ignore their results,
		// even after coroutines stop.
		_generation++;
		StopAllCoroutines();
		StartCoroutine(GenerateGrid());
	}

	public void DestroyChildren()
	{
		var trans = transform;
		// Children are walked backwards and the prefab is skipped, so a prefab placed under the
		// grid survives the regenerate.
		for (int i = trans.childCount - 1; i >= 0; i--)
		{
			var child = trans.GetChild(i).gameObject;
			if (child != Prefab)
			{
				Destroy(child);
			}
		}
	}

	private IEnumerator GenerateGrid()
	{
		IMaterialLibrary library = Injector.TryResolve<IMaterialLibrary>();
		if (library == null)
		{
			Debug.Log("Material library isn't initialised. This script should only be used while a project is loaded.", this);
			yield break;
		}

		// Cell spacing is padding plus the prefab footprint on X and Z, e.g. a 2 by 3 prefab with
		// 0.5 padding gives 2.5 by 3.5.
		HierarchyUtils.TryGetBounds(Prefab.GetComponentsInChildren<Renderer>(), out Bounds bounds);
		Vector2 spacing = Padding;
		spacing.x += bounds.size.x;
		spacing.y += bounds.size.z;

		// The grid is square-ish: 10 items gives width 4, filling rows of 4, 4 and 2.
		int width = Mathf.CeilToInt(Mathf.Sqrt(library.AllItems.Count));
		float x = 0;
		float z = 0;
		var generation = _generation;
		foreach (var data in library.AllItems)
		{
			var pos = new Vector3(x * spacing.x, 0, z * spacing.y);
			library.LoadModel(data.GUID, data =>
			{
				// Return if somehow a new generation was instantiated before we got all the data (can depend on how cached everything is).
				if (generation != _generation || data?.Material == null)
				{
					return;
				}

				GameObject gameObject = Instantiate(Prefab, pos, Quaternion.identity, transform);
				gameObject.name = data.Name;
				foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>())
				{
					renderer.material = data.Material;
				}
			});

			x++;
			if (x >= width)
			{
				x = 0;
				z++;
			}
			// One item is requested per frame to spread out the load requests.
			yield return null;
		}
	}
}
