/*
 * Carries material customizations from a source object over to the prefab object created from it.
 * OnCreatingPrefab runs only when some source renderer has more than one material entry. In that
 * case it records, under the new prefab's guid, which entity ids on each renderer use each
 * non-default material. The load handler stays subscribed only while such records are pending.
 * When the matching object loads, renderers are paired by comparing default materials, the id sets
 * are moved to the paired indices and each material is applied. OnCreatingPrefab therefore has to
 * run before the new object loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class PrefabMaterialController : IDisposable, IPrefabMaterialController
{
	public readonly IEventSourcingApi EventSourcingApi;
	public readonly IProjectObjectController ProjectObjectController;
	public readonly IMaterialCustomizationController MaterialCustomizationController;

	/// <summary>
	/// Pending records, keyed by the guid of a prefab object that has not loaded yet; each entry is
	/// removed when that object loads.
	/// </summary>
	private readonly Dictionary<string, MaterialAssignmentGroup> ObjectGuidToMaterialAssignments = new Dictionary<string, MaterialAssignmentGroup>();

	public PrefabMaterialController(IEventSourcingApi eventSourcingApi, IProjectObjectController projectObjectController, IMaterialCustomizationController materialCustomizationController)
	{
		EventSourcingApi = eventSourcingApi;
		ProjectObjectController = projectObjectController;
		MaterialCustomizationController = materialCustomizationController;
	}

	public void Dispose()
	{
		ProjectObjectController.OnProjectObjectLoaded -= OnProjectObjectLoaded;
		ObjectGuidToMaterialAssignments.Clear();
	}

	public void OnCreatingPrefab(IProjectObject sourceObject, string newGuid)
	{
		if (TryGatherMaterialAssignments(sourceObject, out var materialAssignments))
		{
			// The first pending record subscribes to the load event. Dictionary.Add throws if the
			// same guid is recorded twice before loading.
			if (ObjectGuidToMaterialAssignments.Count == 0)
				ProjectObjectController.OnProjectObjectLoaded += OnProjectObjectLoaded;
			ObjectGuidToMaterialAssignments.Add(newGuid, materialAssignments);
		}
	}

	private bool TryGatherMaterialAssignments(IProjectObject projectObject, out MaterialAssignmentGroup assignments)
	{
		SubObjectMaterials materials = projectObject.SubObjectMaterials;
		int rendererCount = materials.RendererCount;

		bool hasModifiedMaterial = false;
		for (int rendererIndex = 0; rendererIndex < rendererCount; rendererIndex++)
		{
			var materialConfigData = materials.GetRendererInfo(rendererIndex);
			// Any renderer with more than one material entry counts as modified; only objects with
			// at least one such renderer are captured.
			if (materialConfigData.Materials.Count > 1)
			{
				hasModifiedMaterial = true;
				break;
			}
		}
		if (!hasModifiedMaterial)
		{
			assignments = null;
			return false;
		}

		assignments = new MaterialAssignmentGroup(projectObject);

		var instanceIds = ObjectPool.AcquireSet<int>();
		// For each renderer and each non-default material, the entity ids that use that material
		// are stored at the renderer's index. For example, material M on renderers 0 and 2 of a
		// three-renderer object gives M the array [ids, null, ids].
		for (int rendererIndex = 0; rendererIndex < rendererCount; rendererIndex++)
		{
			var materialInfo = materials.GetRendererInfo(rendererIndex);
			for (int matIndex = 0; matIndex < materialInfo.MaterialDatas.Count; matIndex++)
			{
				var materialData = materialInfo.MaterialDatas[matIndex];
				if (!materialData.IsDefault)
				{
					if (!assignments.MaterialToEntityIdsPerRenderer.TryGetValue(materialData, out var entityIdsPerRenderer))
					{
						entityIdsPerRenderer = new HashSet<int>[rendererCount];
						assignments.MaterialToEntityIdsPerRenderer.Add(materialData, entityIdsPerRenderer);
					}

					// The pooled id set is reused for every material, so it is cleared before each
					// gather.
					instanceIds.Clear();
					materialInfo.GatherInstanceIDsWithMaterial(matIndex, instanceIds);

					var entityIds = new HashSet<int>();
					projectObject.ModelLinker.InstanceIdsToEntityIds(instanceIds, entityIds);
					entityIdsPerRenderer[rendererIndex] = entityIds;
				}
			}
		}
		ObjectPool.Release(instanceIds);
		return true;
	}
	private class MaterialAssignmentGroup
	{
		/// <summary>
		/// Indexed by source renderer; prefab renderers are later matched against these default
		/// materials.
		/// </summary>
		public readonly Material[] DefaultMaterials;
		public readonly Dictionary<MaterialData, HashSet<int>[]> MaterialToEntityIdsPerRenderer = new();

		public MaterialAssignmentGroup(Material[] defaultMaterials) => DefaultMaterials = defaultMaterials;

		public MaterialAssignmentGroup(IProjectObject projectObject)
		{
			DefaultMaterials = new Material[projectObject.SubObjectMaterials.RendererCount];
			for (int i = 0; i < DefaultMaterials.Length; i++)
			{
				var rendererInfo = projectObject.SubObjectMaterials.GetRendererInfo(i);
				DefaultMaterials[i] = rendererInfo.DefaultMaterial;
			}
		}
	}

	private void OnProjectObjectLoaded(IProjectObject projectObject)
	{
		// Remove both fetches and drops the record, so each record is applied at most once.
		if (ObjectGuidToMaterialAssignments.Remove(projectObject.Data.GUID, out var materialAssignments))
		{
			try
			{
				// Errors are logged rather than thrown, so the unsubscribe below still runs.
				AssignMaterials(projectObject, materialAssignments);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
			if (ObjectGuidToMaterialAssignments.Count == 0)
				ProjectObjectController.OnProjectObjectLoaded -= OnProjectObjectLoaded;
		}
	}

	private void AssignMaterials(IProjectObject prefab, MaterialAssignmentGroup materialAssignments)
	{
		var sourceRendererToPrefabIndex = ObjectPool.AcquireList<int>(0);
		CalculateRendererIndexReassignments(materialAssignments.DefaultMaterials, prefab, sourceRendererToPrefabIndex);

		foreach (var (materialData, entityIdsPerRenderer) in materialAssignments.MaterialToEntityIdsPerRenderer)
		{
			var entityIdsPerRendererResized = RemapEntityIds(entityIdsPerRenderer, sourceRendererToPrefabIndex, prefab.SubObjectMaterials.RendererCount);
			MaterialCustomizationController.SetMaterial(prefab, entityIdsPerRendererResized, materialData);
		}

		ObjectPool.Release(sourceRendererToPrefabIndex);
	}

	private void CalculateRendererIndexReassignments(Material[] sourceMaterials, IProjectObject prefab, List<int> sourceRendererToPrefabIndex)
	{
		// Every source renderer starts unmapped, as -1.
		for (int i = 0; i < sourceMaterials.Length; i++)
			sourceRendererToPrefabIndex.Add(-1);


		var prefabMaterialInfo = prefab.SubObjectMaterials;
		int prefabRendererCount = prefabMaterialInfo.RendererCount;
		for (int prefabRendererIndex = 0; prefabRendererIndex < prefabRendererCount; prefabRendererIndex++)
		{
			var rendererInfo = prefabMaterialInfo.GetRendererInfo(prefabRendererIndex);
			for (int i = 0; i < sourceMaterials.Length; i++)
			{
				// Each prefab renderer is assigned to the first source renderer with an equal
				// default material, and a later prefab renderer matching the same source
				// overwrites it. For example, sources [A, B] and prefab renderers [B, A] give the
				// map [1, 0].
				if (AreMaterialsEqual(rendererInfo.DefaultMaterial, sourceMaterials[i]))
				{
					sourceRendererToPrefabIndex[i] = prefabRendererIndex;
					break;
				}
			}
		}
	}

	private static bool AreMaterialsEqual(Material a, Material b)
	{
		if (a == b)
			return true;

		// Beyond reference equality, two materials match only if they share a shader and the same
		// enabled keywords in the same order. Their colour, float, int and vector properties must
		// also be equal; other property types, such as textures, are not compared.
		var shader = a.shader;
		if (shader != b.shader)
			return false;

		if (!AreKeywordsEqual(a.enabledKeywords, b.enabledKeywords))
			return false;

		int propertyCount = shader.GetPropertyCount();
		for (int i = 0; i < propertyCount; i++)
		{
			var propertyType = shader.GetPropertyType(i);
			var propertyName = shader.GetPropertyName(i);
			switch (propertyType)
			{
				case ShaderPropertyType.Color:
					if (a.GetColor(propertyName) != b.GetColor(propertyName))
						return false;
					break;
				case ShaderPropertyType.Float:
					if (a.GetFloat(propertyName) != b.GetFloat(propertyName))
						return false;
					break;
				case ShaderPropertyType.Int:
					if (a.GetInteger(propertyName) != b.GetInteger(propertyName))
						return false;
					break;
				case ShaderPropertyType.Vector:
					if (a.GetVector(propertyName) != b.GetVector(propertyName))
						return false;
					break;
			}
		}

		return true;
	}

	private static bool AreKeywordsEqual(LocalKeyword[] a, LocalKeyword[] b)
	{
		if (a.Length != b.Length)
			return false;

		for (int i = 0; i < a.Length; i++)
		{
			var aa = a[i];
			var bb = b[i];
			if (aa.type != bb.type || aa.name != bb.name)
				return false;
		}

		return true;
	}

	private HashSet<int>[] RemapEntityIds(HashSet<int>[] sourceEntityIds, List<int> sourceRendererToPrefabIndex, int prefabRendererCount)
	{
		// Sized to the prefab's renderer count. Unmapped source renderers are dropped and
		// unmatched prefab renderers stay null; for example, the map [1, 0] turns sets [S0, S1]
		// into [S1, S0].
		var resized = new HashSet<int>[prefabRendererCount];
		for (int sourceIndex = 0; sourceIndex < sourceEntityIds.Length; sourceIndex++)
		{
			int prefabIndex = sourceRendererToPrefabIndex[sourceIndex];
			if (prefabIndex >= 0)
				resized[prefabIndex] = sourceEntityIds[sourceIndex];
		}

		return resized;
	}
}
