/*
 * Builds the per-renderer mapping between mesh triangles and model entities. Entity ids are read
 * from each triangle's UV, given dense instance ids in the order they are first seen, and grouped
 * into runs of consecutive triangles. Initialize drives the work as a coroutine, pushing heavy
 * loops onto thread-pool tasks and polling them each frame. Once the linker callback supplies
 * render flags, runs of the same instance within a mesh are merged by reordering the index buffer,
 * each vertex gets its instance's UV in channel 1, and bounds are computed per run.
 * RendererToTriangleToInstanceId then answers triangle-to-instance lookups.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;
using Math = System.Math;
using Object = UnityEngine.Object;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

public class VBModelMapping : ModelMapping
{
	public static readonly FormattedLogger Logger = FormattedLogger.NamedWithTwoParameters("VBModelMapping");

	/// <summary>
	/// Shared placeholder for renderers without a mesh, so the mesh list stays index-aligned with
	/// the renderer array; it is created on first need.
	/// </summary>
	private static Mesh _emptyMesh;

	[JsonIgnore]
	public int NewInstanceCount => NewInstanceEntityIds.Count;

	[JsonIgnore]
	public readonly List<int> NewInstanceEntityIds = new List<int>();
	[JsonIgnore]
	public readonly Dictionary<int, int> NewEntityInstanceIds = new Dictionary<int, int>();

	[JsonIgnore]
	public int[][] RendererToTriangleToInstanceId { get; private set; }

	// Tracking ModelMappedEntity indexes per renderer for debugging visualization.
	private readonly Dictionary<int, DebugData> debugData = new Dictionary<int, DebugData>();

	/// <summary>
	/// Per-entity lists that ExtractMappingFromRenderers logs and then clears.
	/// </summary>
	public class DebugData
	{
		public int EntityId;
		public List<int> indices = new List<int>();
		public List<int> verticies = new List<int>();
	}

	[JsonIgnore]
	private string Identity;

	/// <summary>
	/// Order matters: instances must be read before the linker is created, and the linker's
	/// SubObjectRenderFlags feed both the UV rewrite in SetupModelMapping and the final material
	/// pass.
	/// </summary>
	public IEnumerator Initialize(IProjectObject projectObject, Action<IModelLinker> onModelLinkerCreated)
	{
		Identity = projectObject.Data.ModelFileName;

		var renderers = projectObject.Renderers;
		// Disposed only when the coroutine ends, so the list lives across all the frames the setup
		// yields.
		using var meshes = PooledList<Mesh>.Acquire();

		ExtractMeshesFromRenderers(renderers, meshes);

		var setupInstancesTask = SetupInstances(meshes);
		// Polls the task once per frame instead of blocking the main thread.
		while (!setupInstancesTask.IsCompleted)
		{
			yield return null;
		}

		var modelMappedEntityModelLinker = new Bim360MappedEntityModelLinker(projectObject, this);
		onModelLinkerCreated(modelMappedEntityModelLinker);
		var subObjectRenderFlags = modelMappedEntityModelLinker.SubObjectRenderFlags;

		// Yielding the nested enumerator runs it as a sub-coroutine, which finishes before the
		// material pass.
		yield return SetupModelMapping(meshes, subObjectRenderFlags);

		SetSubObjectRenderFlagsTextures(renderers, subObjectRenderFlags);
	}

	private void ExtractMeshesFromRenderers(Renderer[] renderers, List<Mesh> meshes)
	{
		// Each row holds one slot per triangle of submesh 0, so index count / 3; a 36-index mesh
		// gets 12 slots.
		RendererToTriangleToInstanceId = new int[renderers.Length][];

		for (var i = 0; i < renderers.Length; i++)
		{
			var renderer = renderers[i];
			if (!renderer.TryGetSharedMesh(out var mesh))
			{
				Debug.LogWarning("Unable to get mesh from " + renderer, renderer);
				if (_emptyMesh == null)
				{
					_emptyMesh = new Mesh();
				}

				// The placeholder is still added below, so mesh i always belongs to renderer i.
				mesh = _emptyMesh;
			}

			RendererToTriangleToInstanceId[i] = new int[mesh.GetIndexCount(0) / 3];

			meshes.Add(mesh);
		}
	}

	private async Task SetupInstances(List<Mesh> meshes)
	{
		// One-time thread execution since SetupOldMapping seems to work so much better off the main
		// thread, where after switching back to the main thread it's faster to access the Instances
		// data. 
		await Task.Run(SetupOldMapping);

		// One row per mesh, filled by ExtractMappingFromRenderer at the same index.
		Mapping = new ModelMappingData[meshes.Count][];
		await ExtractMappingFromRenderers(meshes);
	}

	/// <summary>
	/// Extracts the mapped EntityIds from the given meshes' UVs.<br/>
	/// 
	/// Modifies:
	/// - <see cref="Mapping"/>
	/// - <see cref="NewInstanceEntityIds"/>
	/// - <see cref="NewEntityInstanceIds"/>
	/// - <see cref="DebugData"/>
	/// </summary>
	private async Task ExtractMappingFromRenderers(List<Mesh> meshes)
	{
		try
		{
			// Collects per-mesh warnings from the worker; they are printed on this thread
			// afterwards.
			var rendererLogs = ObjectPool.AcquireDictionary<int, StringBuilder>();

			Stopwatch watch = null;
			if (Logger.IsEnabled)
			{
				watch = new Stopwatch();
				watch.Start();
			}

			// Read-only snapshots of the meshes for the worker task to use; they are disposed when
			// the method returns, after the await.
			using var meshDatas = Mesh.AcquireReadOnlyMeshData(meshes);

			if (watch != null)
			{
				watch.Stop();
				Logger.IfEnabled?.LogFormat(Identity, $"{nameof(Mesh.AcquireReadOnlyMeshData)} Took: {watch.ElapsedMilliseconds} ms");
				watch.Restart();
			}

			try
			{
				await Task.Run(() =>
				{
					// A single task walks the meshes in order, so instance ids are handed out in
					// mesh order and the shared id collections are never written from two threads
					// at once.
					for (var i = 0; i < meshes.Count; i++)
					{
						ExtractMappingFromRenderer(i, meshDatas, rendererLogs);
					}
				});
			}
			catch (Exception e)
			{
				// A worker exception is logged here, and the timing and log output below still
				// run.
				Debug.LogException(e);
			}

			if (watch != null)
			{
				watch.Stop();
				Logger.IfEnabled?.LogFormat(Identity, $"{nameof(ExtractMappingFromRenderer)} Took: {watch.ElapsedMilliseconds} ms");
			}

			for (var i = 0; i < meshes.Count; i++)
			{
				if (rendererLogs.TryGetValue(i, out var log))
				{
					Logger.IfEnabled?.LogFormat(Identity, $"{meshes[i].name} {nameof(ExtractMappingFromRenderer)} Log:\n{log}");
				}
			}

			// The debug lists are cleared after logging, so their entries are printed only once.
			foreach (var kvp in debugData)
			{
				var triangleList = kvp.Value;

				Logger.IfEnabled?.LogFormat(Identity, $"{triangleList.EntityId} indices: {triangleList.indices.DeepToString()}");
				Logger.IfEnabled?.LogFormat(Identity, $"{triangleList.EntityId} vertices: {triangleList.verticies.DeepToString()}");

				triangleList.indices.Clear();
				triangleList.verticies.Clear();
			}

			ObjectPool.Release(rendererLogs);
		}
		catch (Exception e)
		{
			Debug.LogError(e);
		}
	}

	/// <summary>
	/// Skips renderers without a mesh and records in rendererMeshIds where each renderer's mesh
	/// sits in the list, because list positions then no longer match renderer positions.
	/// </summary>
	private void ExtractMeshFromRenderer(int rendererId, Renderer renderer, List<Mesh> meshes, Dictionary<int, int> rendererMeshIds)
	{
		if (!renderer.TryGetSharedMesh(out var mesh))
			return;

		rendererMeshIds.Add(rendererId, meshes.Count);
		meshes.Add(mesh);

		RendererToTriangleToInstanceId[rendererId] = new int[mesh.GetIndexCount(0) / 3];
	}

	private void ExtractMappingFromRenderer(int index, Mesh.MeshDataArray meshDatas, Dictionary<int, StringBuilder> rendererLogs)
	{
		// The pooled list is returned when the method ends, so its content is copied out with
		// ToArray before then.
		using var pooledMappingDatas = PooledList<ModelMappingData>.Acquire();
		var mesh = meshDatas[index];
		var triangleToInstanceId = RendererToTriangleToInstanceId[index];

		if (ExtractMappingFromUVs(pooledMappingDatas, mesh, triangleToInstanceId) is { } log)
		{
			rendererLogs.Add(index, log);
		}

		Mapping[index] = pooledMappingDatas.ToArray();
	}

	/// <summary>
	/// Entity ids are carried in the U coordinate and read back as an int through
	/// FloatInt.RawBytesAsInt.
	/// </summary>
	private static int UToID(float u) => FloatInt.RawBytesAsInt(u);

	private StringBuilder ExtractMappingFromUVs(List<ModelMappingData> mappingDatas, Mesh.MeshData mesh, int[] triangleToInstanceId)
	{
		var descriptor = mesh.GetSubMesh(0);

		// Persistent native buffers, disposed by using when the method returns.
		using var indices = NewArray<int>(descriptor.indexCount);
		using var uvs = NewArray<Vector2>(mesh.vertexCount);

		var hasUv1 = mesh.HasVertexAttribute(VertexAttribute.TexCoord1);
		mesh.GetIndices(indices, 0);
		// Prefers UV channel 1 and falls back to channel 0 when the mesh has no second UV set.
		mesh.GetUVs(hasUv1 ? 1 : 0, uvs);

		return ExtractMappingFromUVs(mappingDatas, indices, uvs, triangleToInstanceId);
	}

	private static NativeArray<T> NewArray<T>(int length) where T : struct
	{
		return new NativeArray<T>(length, Allocator.Persistent);
	}

	/// <summary>
	/// Walks submesh 0 one triangle at a time and reads the entity id from the triangle's first
	/// vertex. Consecutive triangles with the same entity form one run, and a change of entity
	/// closes the previous run and opens a new one. For triangle entities A A B A the runs are A
	/// [0,6), B [6,9) and A [9,12), with indexInSubMesh 0, 1 and 2. If A and B are new they get
	/// instance ids n and n+1, so A's second run repeats id n. Each triangle's slot in
	/// triangleToInstanceId receives its run's instance id.
	/// </summary>
	private StringBuilder ExtractMappingFromUVs(List<ModelMappingData> mappingDatas, NativeArray<int> indices, NativeArray<Vector2> uvs, int[] triangleToInstanceId)
	{
		StringBuilder log = null;

		// entityId -1 means no run is open yet, so the first change of entity does not emit a
		// mapping.
		var invalidMappingData = new ModelMappingData { entityId = -1 };
		var currentMappingData = invalidMappingData;

		var i = 0;
		var indexInSubMesh = 0;
		var lastEntityId = -1;
		for (; i < indices.Length; i += 3)
		{
			var vertexIndex = indices[i];
			var entityId = UToID(uvs[vertexIndex].x);
			if (entityId != lastEntityId)
			{
				// A new entity gets the next dense instance id, which is also its position in
				// NewInstanceEntityIds.
				if (!NewEntityInstanceIds.TryGetValue(entityId, out var instanceId))
				{
					instanceId = NewInstanceCount;
					NewEntityInstanceIds.Add(entityId, NewInstanceCount);
					NewInstanceEntityIds.Add(entityId);
				}

				if (currentMappingData.entityId != -1)
				{
					// Setting EndIndex closes the run at the current triangle's first index.
					currentMappingData.EndIndex = i;
					mappingDatas.Add(currentMappingData);
				}

				currentMappingData.entityId = entityId;
				currentMappingData.instanceId = instanceId;
				currentMappingData.indexInSubMesh = indexInSubMesh++;
				currentMappingData.firstIndex = i;
				// -1 marks the run as open until EndIndex is set.
				currentMappingData.indexCount = -1;

				lastEntityId = entityId;
			}

			triangleToInstanceId[i / 3] = currentMappingData.instanceId;
		}

		// Closes the last open run at the total index count; when no run is open, a log line is
		// returned to the caller instead.
		if (currentMappingData.indexCount == -1)
		{
			currentMappingData.EndIndex = i;
			mappingDatas.Add(currentMappingData);

			// This should always happen after a currentMappingData was added to the list, so that the last one doesn't get missed but also isn't set
			// after mappingDatas gets released.
		}
		else
		{
			if (log == null)
			{
				log = new StringBuilder();
			}

			log.AppendLine("Finished extracting mesh mappings without a final mapping");
		}

		return log;
	}

	// This method was modified to run on a background thread. 
	private IEnumerator SetupModelMapping(List<Mesh> meshes, SubObjectRenderFlags subObjectRenderFlags)
	{
		// With no instances there are no mappings to rewrite.
		if (NewInstanceCount <= 0)
			yield break;

		// Sets the size of the scratch buffer, which must hold the largest single run while it is
		// moved.
		var largestMapping = GetLargestIndexCount(Mapping);
		int[] remappingIndices = null;

		for (var r = 0; r < Mapping.Length; r++)
		{
			var mappings = Mapping[r];
			if (mappings.Length == 0)
				continue;

			var mesh = meshes[r];

			using var indicesList = PooledList<int>.Acquire();
			mesh.GetIndices(indicesList, 0);
			// CombineMappings reorders this array in place, and the list is written back with
			// SetIndices below.
			var indices = indicesList.GetInternalArray();

			// Only a mesh whose runs are not in strictly increasing instance order can contain a
			// repeated instance that needs merging.
			var combine = ShouldCombineMappings(mappings, out var firstCombineIndex);
			if (combine)
			{
				if (remappingIndices == null)
				{
					remappingIndices = new int[largestMapping];
				}

				// This takes 91.1% of the time
				var setupInstancesTask = Task.Run(() =>
				{
					CombineMappings(remappingIndices, indices, mappings, firstCombineIndex);
				});

				while (!setupInstancesTask.IsCompleted)
				{
					yield return null;
				}

				// CombineMappings reports the remaining run count in slot 0 of the scratch buffer.
				var count = remappingIndices[0];
				// We actually don't care to change the ModelMapping length, since it's still useful to have a mapping of the
				// instanceless meshes, but it's important for the correct lowest and highest indices to be set in the bounds.
				Array.Resize(ref mappings, count);
				// Resize returns a new array, so it must be stored back for Mapping to see both
				// the trimmed runs and the bounds written below.
				Mapping[r] = mappings;

				mesh.SetIndices(indicesList, mesh.GetTopology(0), 0);
			}

			// Runs on this thread because it calls Mesh APIs.
			SetupUVs(mesh, indices, mappings, subObjectRenderFlags);

			using var pooledVertices = PooledList<Vector3>.Acquire();
			mesh.GetVertices(pooledVertices);
			// Bounds per run come from the mesh's vertex positions and are computed on a worker
			// while this coroutine yields.
			var setupBoundsTask = Task.Run(() =>
			{
				SetupBounds(pooledVertices, indices, mappings);
			});

			while (!setupBoundsTask.IsCompleted)
			{
				yield return null;
			}

			mesh.MarkModified();
		}
	}

	private void SetSubObjectRenderFlagsTextures(Renderer[] renderers, SubObjectRenderFlags subObjectRenderFlags)
	{
		// Applies the flags to every non-null shared material of every non-null renderer.
		for (var r = 0; r < renderers.Length; r++)
		{
			var renderer = renderers[r];
			if (renderer == null)
				continue;

			var sharedMaterials = renderer.sharedMaterials;
			foreach (var material in sharedMaterials)
			{
				if (material == null)
					continue;

				subObjectRenderFlags.ApplyToMaterial(material);
			}
		}
	}

	/// <summary>
	/// Returns the largest indexCount over all runs of all renderers, or 0 when there are none.
	/// </summary>
	private static int GetLargestIndexCount(ModelMappingData[][] mappings)
	{
		var largest = 0;
		for (var r = 0; r < mappings.Length; r++)
		{
			var data = mappings[r];
			for (var d = 0; d < data.Length; d++)
			{
				largest = Math.Max(largest, data[d].indexCount);
			}
		}

		return largest;
	}

	/// <summary>
	/// Returns true at the first run whose instance id is not greater than the one before it; ids
	/// 0,1,0 give index 2. Ids 5,2, from a mesh that reuses entities seen in earlier meshes, also
	/// return true with no repeat, and CombineMappings then finds no match and moves on. Needs at
	/// least one mapping.
	/// </summary>
	private static bool ShouldCombineMappings(ModelMappingData[] mappings, out int firstCombineIndex)
	{
		var mappingsLength = mappings.Length;

		var previousEntityId = mappings[0].instanceId;
		for (var i = 1; i < mappingsLength; i++)
		{
			var mappingData = mappings[i];
			if (mappingData.instanceId > previousEntityId)
			{
				previousEntityId = mappingData.instanceId;
				continue;
			}

			firstCombineIndex = i;
			return true;
		}

		firstCombineIndex = -1;
		return false;
	}

	// This takes 91.1% of the time
	private static void CombineMappings(int[] remappingIndices, int[] indices, ModelMappingData[] mappings, int firstCombineIndex)
	{
		// Logical length. Trailing array slots go stale as runs are removed, and the caller trims
		// them.
		var mappingsLength = mappings.Length;

		var timer = SimpleTimer.Start();

		var lowestSameEntityFoundIndex = int.MaxValue;
		var previousEntityId = mappings[firstCombineIndex - 1].instanceId;
		var combinationCount = 0;
		// Each run that breaks the increasing order is looked up among earlier runs. On a match,
		// its indices are moved to sit right after the matching run, which absorbs them. For
		// example, A [0,6), B [6,9), A [9,12) becomes A [0,9), B [9,12), and the second A entry is
		// removed.
		for (var i = firstCombineIndex; i < mappingsLength; i++)
		{
			var mapping = mappings[i];
			if (mapping.instanceId > previousEntityId)
			{
				previousEntityId = mapping.instanceId;
				continue;
			}

			// Only the first earlier run with the same instance id is used.
			for (var ii = 0; ii < i; ii++)
			{
				ref var cmpMapping = ref mappings[ii];
				if (cmpMapping.instanceId != mapping.instanceId)
				{
					continue;
				}

				if (lowestSameEntityFoundIndex > i)
				{
					lowestSameEntityFoundIndex = i;
				}

				combinationCount++;

				// Copy the second mapping making up the first part of the data
				Array.Copy(indices, mapping.firstIndex, remappingIndices, 0, mapping.indexCount);

				// The runs between the matched run and this one occupy [EndIndex of the match,
				// firstIndex of this run) and are shifted up by this run's length; Array.Copy
				// handles the overlapping source and destination.
				var firstIndexAfterPreviousMapping = cmpMapping.EndIndex;

				// Move the previous mappings around to make more space for the first mapping
				Array.Copy(indices, firstIndexAfterPreviousMapping, indices,
					firstIndexAfterPreviousMapping + mapping.indexCount,
					mapping.firstIndex - firstIndexAfterPreviousMapping
				);

				// Copy back the second mapping after moving everything up to make space for it
				Array.Copy(remappingIndices, 0, indices, firstIndexAfterPreviousMapping, mapping.indexCount);

				// Add the completed data to the first mapping, preparing the Mapping Data Array to have the duplicate mapped entity 
				// removed
				cmpMapping.indexCount += mapping.indexCount;

				// Remove the completed entity from the Mapping Data Array
				mappingsLength--;
				// Shifts the later entries down over the removed one. Runs after it keep their
				// firstIndex, because the region up to its old end is only reordered.
				Array.Copy(mappings, i + 1, mappings, i, mappingsLength - i);

				// Update the index in submesh of all remaining mapping data after removing the completed one 
				for (var mm = i; mm < mappingsLength; mm++)
				{
					mappings[mm].indexInSubMesh--;
				}

				// Update the first index of all remaining mapping data that isn't going to be used for the optimization progress so that the next
				// mapping data can still find the rest of the data after combining the completed mapping data into the first mapping. 
				for (var mm = ii + 1; mm < i; mm++)
				{
					mappings[mm].firstIndex += mapping.indexCount;
				}

				// Since the following mapping got copied back an index, move back the index too to also process that mapping
				i--;

				// previousEntityId is left unchanged, so the entry now at i is compared against
				// the same predecessor.
				break;
			}

			previousEntityId = mapping.instanceId;
		}

		// Slot 0 of the scratch buffer returns the new run count to SetupModelMapping.
		remappingIndices[0] = mappingsLength;

		// Nothing is reported when no run was merged and the timer stays at or below 0.1.
		if (mappings.Length == mappingsLength && timer.ElapsedTime <= 0.1)
			return;

		timer.name += $"Combined {mappings.Length} Mappings into {mappingsLength} from {mappings[mappings.Length - 1].EndIndex} Indices";

		timer.Dispose();
	}

	/// <summary>
	/// Gives every vertex the UV of the instance whose run references it, then writes the list to
	/// UV channel 1, replacing what was there. A vertex shared by two runs keeps the UV of the
	/// later run in the array, and vertices no run references stay at (0,0).
	/// </summary>
	private static void SetupUVs(Mesh mesh, int[] indices, ModelMappingData[] modelMappingDataGroup,
		SubObjectRenderFlags subObjectRenderFlags)
	{
		// Indices: 0 1 2 3 4 5 6 7 8 9
		// * - UVs - *
		// Vertex Indices: 3 4 5 8 5 4 3 4 9 5


		var vertexCount = mesh.vertexCount;

		var pooledUVs = ObjectPool.AcquireList<Vector2>(vertexCount);
		// Fills the list to vertexCount so it can be indexed by vertex below.
		for (var i = 0; i < vertexCount; i++)
		{
			pooledUVs.Add(default);
		}

		for (var i = 0; i < modelMappingDataGroup.Length; i++)
		{
			var mappingData = modelMappingDataGroup[i];

			var uv = subObjectRenderFlags.InstanceIdToUv(mappingData.instanceId);

			// Start at firstIndex instead of firstVertex, since there's a mix of vertices from both different and same entities nested next to each other.
			// EntityA: 0 1 2 3
			// EntityB: 3 4 5 6 7 8 9
			// EntityA: 9 10 11 12 13

			var firstIndex = mappingData.firstIndex;
			var endIndex = mappingData.EndIndex;
			for (var j = firstIndex; j < endIndex; j++)
			{
				pooledUVs[indices[j]] = uv;
			}
		}

		mesh.SetUVs(1, pooledUVs);

		ObjectPool.Release(pooledUVs);
	}

	/// <summary>
	/// Computes an axis-aligned box for each run from all the vertices its indices reference,
	/// starting from the first one, and stores it in the array. Each run must have at least one
	/// index.
	/// </summary>
	private static void SetupBounds(List<Vector3> vertices, int[] indices, ModelMappingData[] mappings)
	{
		for (var i = 0; i < mappings.Length; i++)
		{
			var mappingData = mappings[i];
			var firstIndex = mappingData.firstIndex;
			var endIndex = mappingData.EndIndex;

			var index = indices[firstIndex];

			var mapping = vertices[index];
			var highest = mapping;

			firstIndex++;

			for (; firstIndex < endIndex; firstIndex++)
			{
				index = indices[firstIndex];

				var vertex = vertices[index];
				if (mapping.x > vertex.x)
				{
					mapping.x = vertex.x;
				}

				if (highest.x < vertex.x)
				{
					highest.x = vertex.x;
				}

				if (mapping.y > vertex.y)
				{
					mapping.y = vertex.y;
				}

				if (highest.y < vertex.y)
				{
					highest.y = vertex.y;
				}

				if (mapping.z > vertex.z)
				{
					mapping.z = vertex.z;
				}

				if (highest.z < vertex.z)
				{
					highest.z = vertex.z;
				}
			}

			var bounds = new Bounds();
			bounds.SetMinMax(mapping, highest);

			mappingData.bounds = bounds.ToVbBounds();
			// Written back by index so the array holds the new bounds.
			mappings[i] = mappingData;
		}
	}

	/// <summary>
	/// Logs the first problem found, prefixed by name, and stays silent when the runs pass.
	/// </summary>
	public static void Validate(string name, ModelMappingData[] mappings, int indexCount)
	{
		var error = Validate(mappings, indexCount, true);
		if (error != null)
		{
			Debug.LogError($"{name}: {error}");
		}
	}

	private static string Validate(ModelMappingData[] mappings, int indexCount, bool returnErrorDetails)
	{
		// Without details, error is an empty string: a failure still returns non-null, but the ??
		// below never builds the message.
		var error = returnErrorDetails ? null : string.Empty;

		// Runs must tile the index buffer from 0 with no gaps or overlaps, each must be non-empty
		// and a multiple of 3, and none may end past indexCount. A last run that ends before
		// indexCount is not flagged.
		var expectedFirstIndex = 0;
		for (var i = 0; i < mappings.Length; i++)
		{
			var mapping = mappings[i];
			if (mapping.firstIndex != expectedFirstIndex)
			{
				return error ?? ($"[{i}] First index isn't right after the previous mapping (not sorted):" +
					$"\n- Previous: {(i > 0 ? (object)mappings[i - 1] : null)}" +
					$"\n- Current: {mapping}");
			}

			if (mapping.indexCount == 0)
			{
				return error ?? ($"[{i}] Mapping has no indices: {mapping}");
			}

			var triangleCount = mapping.indexCount / 3;
			if (mapping.indexCount != triangleCount * 3)
			{
				return error ?? ($"[{i}] Index count isn't a multiple of 3: {mapping}");
			}

			expectedFirstIndex = mapping.EndIndex;

			if (expectedFirstIndex > indexCount)
			{
				return error ?? ($"[{i}] Index count is out of range:" +
					$" Mapping={mapping}" +
					$" Count={indexCount}");
			}
		}

		return null;
	}

	/// <summary>
	/// renderer must be at the same position in renderers as in Initialize; otherwise IndexOf gives
	/// -1 and the lookup throws. physicsTriangleIndex counts triangles of submesh 0.
	/// </summary>
	public int GetInstanceId(Renderer[] renderers, Renderer renderer, int physicsTriangleIndex)
	{
		var subMeshId = Array.IndexOf(renderers, renderer);
		return RendererToTriangleToInstanceId[subMeshId][physicsTriangleIndex];
	}
}
