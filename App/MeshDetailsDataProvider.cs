/*
 * Builds the mesh statistics panel for an inspector whose selection is exactly one target. A
 * project object gets an optional sub-selection summary and then per-mesh headers from its
 * renderer infos. A resource instance gets the same per-mesh headers from the renderers of its
 * distributable object. Every path funnels through GenerateFields, which appends one header per
 * mesh and adds that mesh's vertex and index counts to running totals. Each caller then inserts
 * the totals above its own mesh headers. All counts are formatted with NumberFormat, so 12345
 * shows with group separators.
 */
using Deets;
using Lorsania.Unity;
using UnityEngine;
using UnityEngine.Rendering;
using TELSANIA.Resources;

public class MeshDetailsDataProvider : IInspectorDataProvider
{
	public const string NumberFormat = "N0";
	public readonly ISubSelection SubSelection;
	public Feature Feature => Features.Materials;

	public MeshDetailsDataProvider(ISubSelection subSelection)
	{
		SubSelection = subSelection;
	}

	public void ProvideData(InspectorData data)
	{
		// Multi-selections and empty selections get no mesh panel at all.
		if (data.Targets.Count != 1)
			return;

		// Check for IProjectObject:
		if (data.Targets.TryConvertFirst(out IProjectObject projectObject))
		{
			var details = data.GetOrCreate<MeshDetailsData>();

			// Sub-selection fields are added before the whole-object fields, so the totals
			// inserted later at the captured index land below them.
			if (SubSelection.TryGet(projectObject, out var subSelection)
			    && subSelection.SelectedIds.Count > 0)
			{
				ProvideData(details.Value, subSelection);
			}

			ProvideData(details.Value, projectObject);

			return;
		}

		// Check for ResourceInstance:
		if (data.Targets.TryConvertFirst(out ResourceInstance resourceInstance))
		{
			// The panel is created only when a live distributable object exists, so a destroyed or
			// missing one leaves no empty panel behind.
			var distributableObject = ObjectDistribution.DistributableObject(resourceInstance);

			if (!distributableObject.IsNullOrDestroyed())
			{
				var details = data.GetOrCreate<MeshDetailsData>();
				ProvideData(details.Value, distributableObject);
			}
		}
	}

	/// <summary>
	/// Counts only the parts of the object that fall inside the sub-selection. It sums the index
	/// counts of renderer mappings whose instance id is in the recursively selected set, and it
	/// counts the distinct entities those instance ids resolve to.
	/// </summary>
	private void ProvideData(MeshDetailsData details, ObjectSubSelection subSelection)
	{
		ulong indexCount = 0;
		var instanceIds = subSelection.RecursivelySelectedInstanceIDSet;
		var target = subSelection.Target;
		// The mapping is indexed by renderer position, so it needs at least as many entries as the
		// target has renderers.
		var mappings = subSelection.Target.Data.ModelMapping.Mapping;
		var rendererCount = target.Renderers.Length;

		for (var i = 0; i < rendererCount; i++)
		{
			var indexToInstanceIds = mappings[i];

			foreach (var idToInstanceId in indexToInstanceIds)
			{
				if (instanceIds.Contains(idToInstanceId.instanceId))
					indexCount += (uint)idToInstanceId.indexCount;
			}
		}

		// The entity set is borrowed from the pool, so its count is read before the set goes back.
		var entityIds = ObjectPool.AcquireSet<int>();
		target.ModelLinker.InstanceIdsToEntityIds(instanceIds, entityIds);
		var subObjectCount = entityIds.Count;
		ObjectPool.Release(entityIds);
		details.Fields.Add(EventfulField.Create("Sub-Selection Object Count", subObjectCount.ToString(NumberFormat)));

		// Integer division turns indices into triangles, so 36 selected indices show as 12 and 37
		// also show as 12.
		var triCount = indexCount / 3;
		details.Fields.Add(EventfulField.Create("Sub-Selection Triangle Count", triCount.ToString(NumberFormat)));
	}

	private void ProvideData(MeshDetailsData details, IProjectObject projectObject)
	{
		// The insert position is captured before any mesh headers are appended. With 2
		// sub-selection fields already present, the meshes go at 2 and beyond, and the totals are
		// later inserted at 2.
		var insertIndex = details.Fields.Count;
		ulong vertexCount = 0;
		ulong indexCount = 0;
		var rendererCount = projectObject.SubObjectMaterials.RendererCount;

		for (var i = 0; i < rendererCount; i++)
		{
			var info = projectObject.SubObjectMaterials.GetRendererInfo(i);
			GenerateFields(details, $"Mesh {i + 1}", info.Mesh, info.DefaultMaterial, ref vertexCount, ref indexCount);
		}

		var triCount = indexCount / 3;
		// Both totals are inserted at the same index, so the vertex total inserted second ends up
		// above the triangle total.
		details.Fields.Insert(insertIndex, EventfulField.Create("Total Triangle Count", triCount.ToString(NumberFormat)));
		details.Fields.Insert(insertIndex, EventfulField.Create("Total Vertex Count", vertexCount.ToString(NumberFormat)));
	}

	private void ProvideData(MeshDetailsData details, IDistributableObject distributableObject)
	{
		ulong vertexCount = 0;
		ulong indexCount = 0;
		var rendererCount = distributableObject.Renderers.Length;

		for (var i = 0; i < rendererCount; i++)
		{
			var r = distributableObject.Renderers[i];

			// A renderer without a MeshFilter adds no header and nothing to the totals, and the
			// header is labelled with the filter's object name.
			if (r.TryGetComponent(out MeshFilter meshFilter))
				GenerateFields(details, meshFilter.name, meshFilter.sharedMesh, r.sharedMaterial, ref vertexCount, ref indexCount);
		}

		var triCount = indexCount / 3;
		// The totals go at index 0 because this path adds no sub-selection fields ahead of them.
		details.Fields.Insert(0, EventfulField.Create("Total Triangle Count", triCount.ToString(NumberFormat)));
		details.Fields.Insert(0, EventfulField.Create("Total Vertex Count", vertexCount.ToString(NumberFormat)));
	}

	/// <summary>
	/// Appends a header for one mesh, holding its default material when present, its vertex,
	/// triangle and sub-mesh counts, and an attributes sub-header. It adds the mesh's vertices and
	/// summed indices to the caller's running totals.
	/// </summary>
	private void GenerateFields(MeshDetailsData details, string name, Mesh mesh, Material defaultMaterial, ref ulong totalVertexCount, ref ulong totalIndexCount)
	{
		var meshData = new HeaderFieldData();
		details.Fields.Add(EventfulField.Create(name, meshData));

		if (defaultMaterial != null)
			meshData.Fields.Add(EventfulField.Create("Default Material", defaultMaterial.name));

		var vertexCount = mesh.vertexCount;
		totalVertexCount += (uint)vertexCount;
		meshData.Fields.Add(EventfulField.Create("Vertex Count", vertexCount.ToString(NumberFormat)));

		var subMeshCount = mesh.subMeshCount;
		uint indexCount = 0;

		// Triangles are counted across every sub-mesh: sub-meshes with 6 and 30 indices give 36
		// indices, which is 12 triangles.
		for (var i = 0; i < subMeshCount; i++)
		{
			indexCount += mesh.GetIndexCount(i);
		}

		totalIndexCount += indexCount;
		var triCount = indexCount / 3;
		meshData.Fields.Add(EventfulField.Create("Triangle Count", triCount.ToString(NumberFormat)));
		meshData.Fields.Add(EventfulField.Create("Sub-Mesh Count", subMeshCount.ToString(NumberFormat)));

		var attributesDetails = new HeaderFieldData(null, true);
		meshData.Fields.Add(EventfulField.Create("Attributes", attributesDetails));

		var descriptors = mesh.GetVertexAttributes();

		foreach (var descriptor in descriptors)
		{
			// Each attribute row reads as dimension times format, for example "3 x Float32" for a
			// three-component float attribute.
			attributesDetails.Fields.Add(EventfulField.Create(AttributeToString(descriptor.attribute), $"{descriptor.dimension} x {descriptor.format}"));
		}
	}

	/// <summary>
	/// Gives friendlier labels for colour, the eight UV channels and the blend data, and falls back
	/// to the enum name for everything else, such as Position or Normal.
	/// </summary>
	private static string AttributeToString(VertexAttribute attribute)
	{
		return attribute switch
		{
			VertexAttribute.Color => "Colour",
			VertexAttribute.TexCoord0 => "UV 0",
			VertexAttribute.TexCoord1 => "UV 1",
			VertexAttribute.TexCoord2 => "UV 2",
			VertexAttribute.TexCoord3 => "UV 3",
			VertexAttribute.TexCoord4 => "UV 4",
			VertexAttribute.TexCoord5 => "UV 5",
			VertexAttribute.TexCoord6 => "UV 6",
			VertexAttribute.TexCoord7 => "UV 7",
			VertexAttribute.BlendWeight => "Blend Weight",
			VertexAttribute.BlendIndices => "Blend Indices",
			_ => attribute.ToString()
		};
	}
}
