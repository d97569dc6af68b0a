/*
 * Tracks which material each sub-object of one renderer's combined mesh uses, with one sub-mesh
 * per material, and changes it by moving the sub-object's index ranges between sub-meshes.
 * Materials, MaterialDatas and SubMeshToDataIndices are parallel lists indexed by sub-mesh, and
 * each Mappings entry records its sub-mesh, its slot in that sub-mesh's data index list and its
 * index range. PrepareSetMaterial resolves the target sub-mesh, appending a material instance if
 * needed. The SetMaterial coroutine then reshuffles mappings and indices on a worker task, drops
 * emptied sub-meshes and writes the indices to the mesh.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public class SubObjectMeshes
{
	public readonly IProjectObject ProjectObject;
	public readonly Mesh           Mesh;
	public readonly Renderer       Renderer;

	public readonly Material            DefaultMaterial;
	public readonly MaterialData        DefaultMaterialData;
	public readonly List<MaterialData>  MaterialDatas = new List<MaterialData>();
	public readonly List<Material>      Materials     = new List<Material>();
	public readonly ModelMappingData[]  Mappings;

	/// <summary>
	/// Null when no mappings were given, which makes PrepareSetMaterial return a default Command
	/// and the instance lookups return false.
	/// </summary>
	private readonly Dictionary<int, List<int>> InstanceIdToDataIndices;
	/// <summary>
	/// Per sub-mesh, the data indices of its mappings, kept so that
	/// SubMeshToDataIndices[m.subMesh][m.indexInSubMesh] leads back to m, as Validate checks.
	/// </summary>
	private readonly List<List<int>> SubMeshToDataIndices = new List<List<int>>();

	public SubObjectMeshes(IProjectObject projectObject, int index, Mesh mesh, Renderer renderer, string defaultMaterialNameFormat, ModelMappingData[] mappings)
	{
		ProjectObject = projectObject;
		Mesh          = mesh;
		Renderer      = renderer;
		Mappings      = mappings;

		Materials.AddRange(renderer.sharedMaterials);

		DefaultMaterial = Materials[0];
		// A named first material is cloned and written back to the renderer, so the rename below
		// applies to the clone; index 0 with format "00" gives "Material 01 - " plus the
		// selectable name.
		if (!string.IsNullOrEmpty(DefaultMaterial.name))
		{
			DefaultMaterial = Object.Instantiate(DefaultMaterial);
			Materials[0] = DefaultMaterial;
			renderer.sharedMaterials = Materials.ToArray();
		}
		DefaultMaterial.name = $"Material {(index + 1).ToString(defaultMaterialNameFormat)} - {projectObject.SelectableName}";

		DefaultMaterialData = CreateDefaultData(DefaultMaterial, index);
		DefaultMaterialData.Apply(DefaultMaterialData.Material, ProjectObject);

		MaterialDatas.Add(DefaultMaterialData);

		Injector.Resolve<IMaterialDatas>().Add(DefaultMaterialData);

		if (Mappings is null)
			return;

		// Every mapping starts listed under sub-mesh 0 in data index order, and one instance ID
		// may own several data indices.
		int count = Mappings.Length;
		List<int> defaultDataIndices = new List<int>(count);
		SubMeshToDataIndices.Add(defaultDataIndices);

		InstanceIdToDataIndices = new Dictionary<int, List<int>>(count);
		HashSet<int> assignedInstances = new HashSet<int>();
		for (int dataIndex = 0; dataIndex < count; ++dataIndex)
		{
			var mapping = Mappings[dataIndex];
			if (!InstanceIdToDataIndices.TryGetValue(mapping.instanceId, out var indices))
			{
				indices = new List<int>();
				InstanceIdToDataIndices.Add(mapping.instanceId, indices);
			}

			assignedInstances.Add(mapping.instanceId);
			indices.Add(dataIndex);
			defaultDataIndices.Add(dataIndex);
		}

		DefaultMaterialData.AddAssignedInstances(ProjectObject, assignedInstances, index);
	}

	public MaterialData CreateDefaultData(Material material, int index)
	{
		// The GUID is the project object GUID, a dot and the index, such as "abc.2" for index 2.
		string guid = $"{ProjectObject.Data.GUID}.{index}";
		return new MaterialData(null,
		                        new MaterialMetaData
		                        {
			                        Name     = material.name,
			                        GUID     = guid,
			                        Material = material,
			                        Color    = MaterialData.GetColorGLTF(material).ToVBColor32()
		                        },
		                        guid,
		                        true,
		                        false);
	}

	public static bool TryParseDefaultMaterialGuid(string guid, out string projectObjectGuid, out int rendererIndex)
	{
		// Splitting at the last dot keeps dots inside the project object GUID, so "a.b.3" gives
		// "a.b" and 3; a non-numeric suffix still sets the GUID part but returns false.
		int indexOfDot = guid.LastIndexOf('.');
		if (indexOfDot < 0)
		{
			projectObjectGuid = null;
			rendererIndex = -1;
			return false;
		}

		projectObjectGuid = guid.Substring(0, indexOfDot);
		if (!int.TryParse(guid.Substring(indexOfDot + 1, guid.Length - (indexOfDot + 1)), out rendererIndex))
			return false;

		return true;
	}

	/// <summary>
	/// Carries the result of PrepareSetMaterial to SetMaterial, which disposes it when done.
	/// </summary>
	public struct Command : IDisposable
	{
		public PooledList<bool> subMeshesModified;
		public PooledList<int>  dataIndices;
		public bool             materialsModified;
		public int              toSubMesh;
		public int rendererIndex;

		public readonly void Dispose()
		{
			dataIndices.Dispose();
			subMeshesModified.Dispose();
		}
	}

	public Command PrepareSetMaterial(IReadOnlyList<int> instanceIds, MaterialData material, int rendererIndex)
	{
		if (InstanceIdToDataIndices is null)
			return default;

		Command command = new Command
		{
			dataIndices      = PooledList<int>.Acquire(instanceIds.Count),
			subMeshesModified = PooledList<bool>.Acquire(SubMeshToDataIndices.Count),
			rendererIndex = rendererIndex,
		};

		if (material is null)
			material = DefaultMaterialData;
		command.toSubMesh = IndexOfMaterial(material, out command.materialsModified);
		// The flags cover every existing sub-mesh and the target: with 3 sub-meshes and a new
		// material, toSubMesh is 3 and 4 flags are needed.
		command.subMeshesModified.IncreaseCount(Math.Max(SubMeshToDataIndices.Count, command.toSubMesh + 1));

		GatherAndSortDataIndices(instanceIds, command);

		if (command.dataIndices.Count == 0)
		{
			// nothing to be done
			command.Dispose();
			return default;
		}

		if (command.materialsModified)
		{
			// A material not yet used here gets its own instance, appended as the last sub-mesh;
			// the sub-mesh count is raised now so toSubMesh exists when indices are loaded and
			// written.
			Material instancedMaterial = material?.Material;
			if (instancedMaterial != null)
			{
				instancedMaterial = Object.Instantiate(instancedMaterial);
				material.Instances.Add(instancedMaterial, ProjectObject);
				Materials.Add(instancedMaterial);
				MaterialDatas.Add(material);
				SubMeshToDataIndices.Add(new List<int>());

				Mesh.subMeshCount = Materials.Count;

				material.Apply(instancedMaterial, ProjectObject);
				ProjectObject.SubObjectRenderFlags.ApplyToMaterial(instancedMaterial);

				IBimCvsSettingsLibrary.Instance?.TryApplyToBimMaterial(ProjectObject, instancedMaterial);
			}
		}

		return command;
	}

	public System.Collections.IEnumerator SetMaterial(Command command)
	{
		// NOTE auftrennen für asynchrone Verarbeitung
		SubMeshIndexModifier indexModifier = ObjectPool.Acquire<SubMeshIndexModifier>();
		// Resized to the current sub-mesh count so Reset covers every sub-mesh that exists when
		// the coroutine runs.
		command.subMeshesModified.IncreaseCount(Math.Max(SubMeshToDataIndices.Count, command.toSubMesh + 1));
		indexModifier.Reset(Mesh, command.toSubMesh, command.subMeshesModified);

		// The mapping tables and index lists are reshuffled off the coroutine, which checks the
		// task once per frame; mesh and renderer are touched only before and after it.
		var task = System.Threading.Tasks.Task.Run(() => SetMaterial(indexModifier, command.dataIndices, command.toSubMesh));
		while (!task.IsCompleted)
			yield return null;

		// Errors are logged so the modifier and the command are still released afterwards.
		try
		{
			// Removing empty sub-meshes first lowers the mesh sub-mesh count, so ApplyModification
			// does not write the dropped slot.
			RemoveEmptySubMeshes(indexModifier, command.materialsModified);

			indexModifier.ApplyModification(Mesh);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}

		ObjectPool.Release(indexModifier);
		command.Dispose();
	}

	private int IndexOfMaterial(MaterialData material, out bool materialsModified)
	{
		int toSubMesh = MaterialDatas.IndexOf(material);
		if (toSubMesh < 0)
		{
			toSubMesh = Materials.Count;
			materialsModified = true;
		}
		else
		{
			materialsModified = false;
		}

		return toSubMesh;
	}

	private void GatherAndSortDataIndices(IReadOnlyList<int> instanceIds, Command command)
	{
		// this ensures that the target mesh is modified
		command.subMeshesModified[command.toSubMesh] = true;

		// An instance's sub-mesh is read from its first mapping and all its data indices move
		// together; unknown instances and those already in the target are skipped.
		foreach (var instanceId in instanceIds)
			if (InstanceIdToDataIndices.TryGetValue(instanceId, out var dataIndices))
			{
				byte fromSubMesh = Mappings[dataIndices[0]].subMesh;
				if (fromSubMesh != command.toSubMesh)
				{
					command.subMeshesModified[fromSubMesh] = true;
					command.dataIndices.AddRange(dataIndices);
				}
			}

		if (command.dataIndices.Count == 0)
			return;

		// sort by sub mesh, then by index in sub mesh
		command.dataIndices.Sort((a, b) =>
		{
			// This order matches each source's SubMeshToDataIndices list, which lets SetMaterial
			// handle all moves from one sub-mesh in a single scan.
			var mappingA = Mappings[a];
			var mappingB = Mappings[b];
			int cmp = mappingA.subMesh.CompareTo(mappingB.subMesh);
			return cmp == 0 ? mappingA.indexInSubMesh.CompareTo(mappingB.indexInSubMesh) : cmp;
		});
	}

	private List<int> GetDataIndices(int index, int requiredFreeCapacity)
	{
		var indices = SubMeshToDataIndices[index];
		// Reserves room beyond the current count, so 4 present and 3 incoming give capacity 7
		// before the worker appends.
		requiredFreeCapacity += indices.Count;
		if (indices.Capacity < requiredFreeCapacity)
			indices.Capacity = requiredFreeCapacity;
		return indices;
	}

	/// <summary>
	/// Needs a non-empty, sorted dataIndices. Each pass of the outer loop scans one source sub-mesh
	/// list in order, matching entries against the next sorted data index and shifting the entries
	/// that stay so their list slot and firstIndex remain valid.
	/// </summary>
	private void SetMaterial(SubMeshIndexModifier subMeshIndexModifier, List<int> dataIndices, int toSubMesh)
	{
		var toDataIndices = GetDataIndices(toSubMesh, dataIndices.Count);

		int indexOfNextDataIndex = 0;
		// Entries removed from the current source list, and indices moved out of it, during this
		// pass.
		int movedFromIndicesInSource = 0;
		int movedToIndicesInTarget = 0;
		int dataIndex = dataIndices[indexOfNextDataIndex];
		// sub mesh is guaranteed to not be our target since it would have already been filtered in GatherAndSortDataIndices
		byte fromSubMesh = Mappings[dataIndex].subMesh;
		var fromDataIndices = SubMeshToDataIndices[fromSubMesh];

		subMeshIndexModifier.SetFromSubMesh(fromSubMesh);

		while (indexOfNextDataIndex < dataIndices.Count)
		{
			for (int fromIndexOfDataIndex = 0; fromIndexOfDataIndex < fromDataIndices.Count; fromIndexOfDataIndex++)
			{
				int currentDataIndex = fromDataIndices[fromIndexOfDataIndex];
				ref var mapping = ref Mappings[currentDataIndex];
				mapping.indexInSubMesh -= movedFromIndicesInSource;

				if (currentDataIndex != dataIndex)
				{
					// move indices of mappings that stay in the source sub mesh
					mapping.firstIndex -= movedToIndicesInTarget;
				}
				else
				{
					if (mapping.subMesh != toSubMesh)
					{
						// Example: source entries A (first 0, 6 indices), B (6, 3) and C (9, 6),
						// moving A and C. A queues 0..6, B becomes slot 0 with firstIndex 0, and C
						// becomes slot 1; MoveIndices gets start 9 with 6 moved, so C's range is
						// cut at 3..9.
						subMeshIndexModifier.MoveIndices(mapping.firstIndex, mapping.indexCount, movedToIndicesInTarget, out int toIndexStart);
						movedToIndicesInTarget += mapping.indexCount;

						// adjust mapping data
						fromDataIndices.RemoveAt(fromIndexOfDataIndex--);
						// The moved mapping goes to the end of the target list at the start
						// MoveIndices gave, and the decrement above keeps the scan from skipping
						// the next entry.
						mapping.subMesh = (byte) toSubMesh;
						mapping.indexInSubMesh = toDataIndices.Count;
						mapping.firstIndex = toIndexStart;
						toDataIndices.Add(currentDataIndex);
					}

					movedFromIndicesInSource++;
					indexOfNextDataIndex++;
					// After the last match dataIndex is -1, but the scan still runs to the end so
					// the remaining entries get shifted.
					dataIndex = indexOfNextDataIndex < dataIndices.Count ? dataIndices[indexOfNextDataIndex] : -1;
				}
			}

			if (dataIndex < 0)
				break;

			// The next sorted data index lies in a later source sub-mesh, so the shift counters
			// restart for that list.
			fromSubMesh = Mappings[dataIndex].subMesh;
			fromDataIndices = SubMeshToDataIndices[fromSubMesh];
			movedFromIndicesInSource = 0;
			movedToIndicesInTarget = 0;
			subMeshIndexModifier.SetFromSubMesh(fromSubMesh);
		}
	}

	/// <summary>
	/// Each empty sub-mesh is replaced by the last one, so only the last slot of the parallel lists
	/// and of the modifier is dropped; the moved sub-mesh keeps its list and ranges, and only its
	/// mappings' subMesh changes.
	/// </summary>
	private void RemoveEmptySubMeshes(SubMeshIndexModifier subMeshIndexModifier, bool materialsModified)
	{
		for (int subMeshIndex = 0; subMeshIndex < SubMeshToDataIndices.Count; ++subMeshIndex)
		{
			if (!SubMeshToDataIndices[subMeshIndex].IsNullOrEmpty())
				continue;

			Material material = Materials[subMeshIndex];
			// The default material is kept, while other emptied materials are unregistered from
			// their data and destroyed.
			if (material != DefaultMaterial)
			{
				MaterialDatas[subMeshIndex]?.Instances.Remove(material);
				Object.Destroy(material);
			}

			int end = SubMeshToDataIndices.Count - 1;
			if (subMeshIndex != end)
			{
				subMeshIndexModifier.SwapSubMeshes(subMeshIndex, end);

				var swap = SubMeshToDataIndices[end];
				SubMeshToDataIndices[subMeshIndex] = swap;
				if (swap is not null)
				{
					byte subMeshIndexBytes = (byte) subMeshIndex;
					int count = swap.Count;
					for (int i = 0; i < count; ++i)
						Mappings[swap[i]].subMesh = subMeshIndexBytes;
				}

				Materials[subMeshIndex] = Materials[end];
				MaterialDatas[subMeshIndex] = MaterialDatas[end];
			}

			SubMeshToDataIndices.RemoveAt(end);
			Materials.RemoveAt(end);
			MaterialDatas.RemoveAt(end);

			materialsModified = true;
		}

		// Set when PrepareSetMaterial appended a sub-mesh or any sub-mesh was removed, and then
		// the mesh count and renderer materials follow Materials.
		if (materialsModified)
		{
			Mesh.subMeshCount = Materials.Count;

			Renderer.materials = Materials.ToArray();
		}
	}

	/// <summary>
	/// The per-renderer array and its set are created on first use; a null allowedInstanceIds or a
	/// null entry for this renderer means no filter.
	/// </summary>
	public void GatherMaterialInstanceIDs(int rendererIndex, Dictionary<MaterialData, HashSet<int>[]> materialToInstanceIDs, HashSet<int>[] allowedInstanceIds)
	{
		for (int subMeshIndex = 0; subMeshIndex < Materials.Count; ++subMeshIndex)
		{
			var materialData = MaterialDatas[subMeshIndex];
			var dataIndices = SubMeshToDataIndices[subMeshIndex];

			materialToInstanceIDs.TryGetValue(materialData, out var rendererToInstanceIds);
			var instanceIds = rendererToInstanceIds?[rendererIndex];

			int count = dataIndices.Count;
			for (int i = 0; i < count; ++i)
			{
				int instanceId = Mappings[dataIndices[i]].instanceId;

				var allowed = allowedInstanceIds?[rendererIndex];
				if (allowed != null && !allowed.Contains(instanceId))
					continue;

				if (rendererToInstanceIds == null)
				{
					rendererToInstanceIds = new HashSet<int>[ProjectObject.SubObjectMaterials.RendererCount];
					materialToInstanceIDs[materialData] = rendererToInstanceIds;
				}

				if (instanceIds == null)
				{
					instanceIds = new HashSet<int>();
					rendererToInstanceIds[rendererIndex] = instanceIds;
				}

				instanceIds.Add(instanceId);
			}
		}
	}

	public bool ContainsInstanceID(int instanceId)
	{
		return InstanceIdToDataIndices is not null && InstanceIdToDataIndices.ContainsKey(instanceId);
	}

	public void GatherInstanceIDsWithMaterial(MaterialData material, HashSet<int> instanceIds)
	{
		int materialIndex = MaterialDatas.IndexOf(material);
		if (materialIndex < 0)
			return;

		GatherInstanceIDsWithMaterial(materialIndex, instanceIds);
	}

	public void GatherInstanceIDsWithMaterial(int materialIndex, HashSet<int> instanceIds)
	{
		var dataIndices = SubMeshToDataIndices[materialIndex];
		int count = dataIndices.Count;
		for (int i = 0; i < count; ++i)
			instanceIds.Add(Mappings[dataIndices[i]].instanceId);
	}

	/// <summary>
	/// Returns true for every known instance, with material null when it uses the default.
	/// </summary>
	public bool TryGetNonDefaultMaterial(int instanceID, out MaterialData material)
	{
		if (InstanceIdToDataIndices is null || !InstanceIdToDataIndices.TryGetValue(instanceID, out var indices))
		{
			material = null;
			return false;
		}

		byte subMeshIndex = Mappings[indices[0]].subMesh;
		material = MaterialDatas[subMeshIndex];

		if (ReferenceEquals(material, DefaultMaterialData))
			material = null;

		return true;
	}

	/// <summary>
	/// Tangents are recalculated only when the mesh lacks a tangent attribute.
	/// </summary>
	public void OnNormalMappedMaterialApplied()
	{
		int count = Mesh.vertexAttributeCount;
		for (int i = 0; i < count; ++i)
			if (Mesh.GetVertexAttribute(i).attribute == UnityEngine.Rendering.VertexAttribute.Tangent)
				return;

		Mesh.RecalculateTangents();
	}

	/// <summary>
	/// Throws on the first broken invariant: sub-mesh count unlike material count, a sub-mesh out
	/// of range, or a list slot not leading back to its mapping.
	/// </summary>
	public void Validate()
	{
		if (Mesh == null)
			return;

		if (Mesh.subMeshCount != Materials.Count)
			throw new Exception("Sub mesh count doesn't match material count.");

		for (int dataIndex = 0; dataIndex < Mappings.Length; ++dataIndex)
		{
			var mapping = Mappings[dataIndex];
			if (mapping.subMesh >= Materials.Count)
				throw new Exception("Sub mesh index out of range.");

			var verifyDataIndex = SubMeshToDataIndices[mapping.subMesh][mapping.indexInSubMesh];
			if (verifyDataIndex != dataIndex)
				throw new Exception($"Data index mismatch:" +
				                    $" SubMeshToDataIndices[{mapping.subMesh}][{mapping.indexInSubMesh}]" +
				                    $" is {verifyDataIndex} != {dataIndex}");
		}

		VBModelMapping.Validate(Mesh.name, Mappings, (int) Mesh.GetIndexCount(0));
	}

	/// <summary>
	/// Each mapping line reads like "- [3] SubMesh[1][0] Start=12, Count=6".
	/// </summary>
	public string DeepToString()
	{
		StringBuilder sb = new StringBuilder();

		sb.AppendLine("SubObjectMeshes:");

		sb.Append("SubMeshToDataIndices: ").Append(SubMeshToDataIndices.Count).AppendLine();
		for (int subMesh = 0; subMesh < SubMeshToDataIndices.Count; ++subMesh)
		{
			sb.Append("- [").Append(subMesh).Append("] =");
			var list = SubMeshToDataIndices[subMesh];
			for (int j = 0; j < list.Count; ++j)
				sb.Append(" ").Append(list[j]);
			sb.AppendLine();
		}

		sb.Append("Sub Objects: ").Append(Mappings.Length).AppendLine();
		for (int i = 0; i < Mappings.Length; ++i)
		{
			var mapping = Mappings[i];
			sb.Append("- [")
			  .Append(i).Append("] SubMesh[")
			  .Append(mapping.subMesh).Append("][").Append(mapping.indexInSubMesh).Append("]")
			  .Append(" Start=").Append(mapping.firstIndex)
			  .Append(", Count=").Append(mapping.indexCount)
			  .AppendLine();
		}

		return sb.ToString();
	}
}
