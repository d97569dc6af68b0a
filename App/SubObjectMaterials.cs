/*
 * Holds one SubObjectMeshes per renderer of a project object and fans queries out across them.
 * Material assignments are queued and applied one at a time by a single coroutine on the project
 * object, and _isSettingMaterial marks whether that coroutine is running.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SubObjectMaterials
{
	public readonly ProjectObject ProjectObject;
	
	public int RendererCount => SubObjectMeshes.Count;

	private bool _isSettingMaterial;
	private readonly Queue<MaterialAssignmentCommand> PendingMaterialAssignments = new();

	private readonly List<SubObjectMeshes> SubObjectMeshes = new();

	public SubObjectMaterials(ProjectObject projectObject)
	{
		ProjectObject = projectObject;

		var mappings = ProjectObject.Data.ModelMapping?.Mapping;

		var renderers = ProjectObject.Renderers;
		// Digit count of the renderer count: 12 renderers gives floor(log10 12 + 1) = 2, so "00".
		// Zero renderers gives negative infinity, which Max clamps to 0, so "".
		int padSize = (int)Math.Max(0, Math.Floor(Math.Log10(renderers.Length) + 1));
		string zeroPad = new string('0', padSize);

		for (int i = 0; i < renderers.Length; i++)
		{
			var renderer = renderers[i];
			var mesh = renderer.GetComponent<MeshFilter>().sharedMesh;
			// Mapping rows are matched to renderers by index, and the row is null when the data
			// has no ModelMapping.
			var mappingArray = mappings?[i];
			SubObjectMeshes.Add(new SubObjectMeshes(ProjectObject, i, mesh, renderer, zeroPad, mappingArray));
		}
	}

	public SubObjectMeshes GetRendererInfo(int rendererIndex)
	{
		return SubObjectMeshes[rendererIndex];
	}

	public readonly struct MaterialAssignmentCommand
	{
		public readonly int RendererIndex;
		public readonly IReadOnlyList<int> InstanceIDs;
		public readonly MaterialData Material;
		public readonly Action OnComplete;
		
		public MaterialAssignmentCommand(int rendererIndex, IReadOnlyList<int> dataIndices, MaterialData material, Action onComplete = null)
		{
			RendererIndex = rendererIndex;
			InstanceIDs = dataIndices;
			Material = material;
			OnComplete = onComplete;
		}
	}
	
	public void SetSubObjectMaterial(MaterialAssignmentCommand assignment)
	{
		if (ProjectObject.IsNullOrDestroyed())
		{
			// A destroyed project object drops the assignment without calling OnComplete, while an
			// empty ID list completes at once.
			return;
		}
		if (assignment.InstanceIDs.IsNullOrEmpty())
		{
			assignment.OnComplete?.Invoke();
			return;
		}

		PendingMaterialAssignments.Enqueue(assignment);
		if (!_isSettingMaterial)
		{
			// Starts a coroutine only if none is running, since a running one drains the queue.
			ProjectObject.StartCoroutine(SetSubObjectMaterial());
		}
	}
	
	/// <summary>
	/// This method processes all pending material assignments and sets the material for each sub-object.
	/// It uses a coroutine to handle the material setting asynchronously.
	/// </summary>
	/// <returns> Handles coroutine behaviour and returns null when finished.
	///   <para><see cref="UnityEngine.MonoBehaviour.StartCoroutine(System.Collections.IEnumerator)"/></para>
	/// </returns>
	private System.Collections.IEnumerator SetSubObjectMaterial()
	{
		// The finally block clears the flag however the loop exits, and restarts processing if
		// assignments are still queued.
		try
		{
			_isSettingMaterial = true;
			while (PendingMaterialAssignments.Count > 0)
			{
				MaterialAssignmentCommand assignment = PendingMaterialAssignments.Dequeue();
				if (assignment.RendererIndex >= SubObjectMeshes.Count)
				{
					// An out-of-range renderer index is logged and skipped, and OnComplete still
					// runs.
					Debug.LogWarning($"Invalid material assignment renderer index {assignment.RendererIndex}" + $" but there are only {SubObjectMeshes.Count} renderers.");
				}
				else
				{
					var work = SubObjectMeshes[assignment.RendererIndex].PrepareSetMaterial(assignment.InstanceIDs, assignment.Material, assignment.RendererIndex);
					if (!work.dataIndices.IsNullOrEmpty())
					{
						// Waits for each SetMaterial before dequeuing the next assignment, so
						// assignments apply in queue order.
						yield return SubObjectMeshes[work.rendererIndex].SetMaterial(work);
					}
				}

				assignment.OnComplete?.Invoke();
			}
		}
		finally
		{
			_isSettingMaterial = false;
			if (PendingMaterialAssignments.Count > 0)
			{
				ProjectObject.StartCoroutine(SetSubObjectMaterial());
			}
		}
	}

	public void GatherMaterialInstanceIDs(Dictionary<MaterialData, HashSet<int>[]> materialToInstanceIDs, HashSet<int>[] allowedInstanceIds)
	{
		for (int i = 0; i < SubObjectMeshes.Count; i++)
		{
			var subobject = SubObjectMeshes[i];
			// Each renderer receives its own index, which it uses when filling the per-renderer
			// arrays.
			subobject.GatherMaterialInstanceIDs(i, materialToInstanceIDs, allowedInstanceIds);
		}
	}

	public void GatherInstanceIDsWithMaterial(MaterialData material, HashSet<int> instanceIds)
	{
		for (int i = 0; i < SubObjectMeshes.Count; i++)
		{
			var subobject = SubObjectMeshes[i];
			subobject.GatherInstanceIDsWithMaterial(material, instanceIds);
		}
	}
	
	public MaterialData GetAssignedNonDefaultMaterial(int instanceID)
	{
		for (int i = 0; i < SubObjectMeshes.Count; i++)
		{
			var subObjectMeshes = SubObjectMeshes[i];
			// The first renderer reporting a non-default material wins, and null is returned if
			// none does.
			if (subObjectMeshes.TryGetNonDefaultMaterial(instanceID, out var materialData))
			{
				return materialData;
			}
		}
		return null;
	}

	public void OnNormalMappedMaterialApplied()
	{
		for (int i = 0; i < SubObjectMeshes.Count; i++)
		{
			SubObjectMeshes[i].OnNormalMappedMaterialApplied();
		}
	}

	public HashSet<MaterialData> GatherAllMaterialDatas()
	{
		HashSet<MaterialData> result = new HashSet<MaterialData>();
		for (int i = 0; i < SubObjectMeshes.Count; i++)
		{
			// The set collapses a material used by several renderers into one entry.
			result.UnionWith(SubObjectMeshes[i].MaterialDatas);
		}
		return result;
	}
}
