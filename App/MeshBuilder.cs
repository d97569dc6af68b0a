/*
 * Holds editable geometry as parallel lists (positions plus optional normals, colors and two UV
 * channels) with an index list and a topology; Build writes them into a Mesh and Read fills them
 * from one. Clear and Read set the Has flags. Those flags decide which optional lists each edit
 * keeps in step and which channels Build uploads. Every instance edit resets Bounds to null, so
 * Build recalculates them unless CalculateBounds runs after the last edit. The static helpers
 * compute extents and transformed box corners without touching an instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Utility class for building meshes.
///
/// Has methods to calculate Axis Aligned Bounding Boxes for a set of points and
/// matrix operations for points.
///
/// Holds lists of vertices, indices, normals, colors and UVs that can be built into
/// or read from a UnityEngine.Mesh.
/// </summary>
public class MeshBuilder
{
	public MeshTopology Topology { get; set; }
	public readonly List<Vector3> Vertices = new List<Vector3>();
	public readonly List<int> Indices = new List<int>();
	public readonly List<Vector3> Normals = new List<Vector3>();
	public readonly List<Color> Colors = new List<Color>();
	public readonly List<Vector2> UV0s = new List<Vector2>();
	public readonly List<Vector2> UV1s = new List<Vector2>();
	public bool HasNormals { get; set; }
	public bool HasUV0s { get; set; }
	public bool HasUV1s { get; set; }
	public bool HasColors { get; set; }
	public Bounds? Bounds { get; set; }


	public MeshBuilder() {}

	public MeshBuilder(int vertexCapacity, int indexCapacity)
	{
		Vertices.Capacity = vertexCapacity;
		Indices.Capacity = indexCapacity;
	}

	/// <summary>
	/// Turns all Has flags off, then turns on only the flags for Normal, Color, TexCoord0 and
	/// TexCoord1 descriptors. Positions need no flag because they are always kept, and other
	/// attributes are ignored.
	/// </summary>
	public void Clear(MeshTopology topology = MeshTopology.Triangles, List<VertexAttributeDescriptor> vertexAttributes = null)
	{
		Topology = topology;
		Vertices.Clear();
		Indices.Clear();
		Normals.Clear();
		UV0s.Clear();
		UV1s.Clear();
		Colors.Clear();
		HasNormals = false;
		HasUV0s = false;
		HasUV1s = false;
		HasColors = false;
		Bounds = null;
		if (vertexAttributes.IsNullOrEmpty())
		{
			return;
		}

		foreach (var attribute in vertexAttributes)
		{
			switch (attribute.attribute)
			{
				case VertexAttribute.Normal:
					HasNormals = true;
					break;
				case VertexAttribute.Color:
					HasColors = true;
					break;
				case VertexAttribute.TexCoord0:
					HasUV0s = true;
					break;
				case VertexAttribute.TexCoord1:
					HasUV1s = true;
					break;
			}
		}
	}

	/// <summary>
	/// Clears the mesh first. An optional channel is uploaded only when its flag is on, so a
	/// flagged list needs one entry per vertex.
	/// </summary>
	public void Build(Mesh mesh)
	{
		mesh.Clear();
		mesh.SetVertices(Vertices);
		if (HasNormals)
		{
			mesh.SetNormals(Normals);
		}

		if (HasColors)
		{
			mesh.SetColors(Colors);
		}

		if (HasUV0s)
		{
			mesh.SetUVs(0, UV0s);
		}

		if (HasUV1s)
		{
			mesh.SetUVs(1, UV1s);
		}

		if (Bounds.HasValue)
		{
			mesh.bounds = Bounds.Value;
		}
		else
		{
			mesh.RecalculateBounds();
		}

		// 16-bit indices reach only vertex 65535, so with 65536 or more vertices the format is
		// widened before the indices are set.
		if (mesh.indexFormat == IndexFormat.UInt16 && Vertices.Count > Convert.ToInt32(UInt16.MaxValue))
		{
			mesh.indexFormat = IndexFormat.UInt32;
		}

		mesh.SetIndices(Indices, Topology, 0, true);
		// Normals are derived from the triangles when none were supplied, which needs the indices
		// set just above.
		if (!HasNormals)
		{
			mesh.RecalculateNormals();
		}
		mesh.MarkModified();
	}

	public Mesh Build()
	{
		var m = new Mesh();
		Build(m);
		return m;
	}

	private static readonly Vector3[] BoundsCorners = new Vector3[8];

	/// <summary>
	/// Stores the result in Bounds so Build uses it; an empty builder stores null.
	/// </summary>
	public Bounds? CalculateBounds()
	{
		return Bounds = CalculateBounds(Vertices);
	}

	public static Bounds? CalculateBounds(List<Vector3> vertices)
	{
		if (vertices == null || vertices.Count == 0) return null;

		GetMinMax(vertices, out var min, out var max);

		var bounds = new Bounds();
		bounds.SetMinMax(min, max);
		return bounds;
	}

	/// <summary>
	/// Requires at least one point: the first seeds min and max, then the rest widen them per axis,
	/// so (1,5,0) and (3,2,-1) give min (1,2,-1) and max (3,5,0).
	/// </summary>
	public static void GetMinMax(IList<Vector3> verts, out Vector3 min, out Vector3 max)
	{
		min = verts[0];
		max = verts[0];
		int length = verts.Count;

		for (int i = 1; i < length; i++)
		{
			var p = verts[i];
			if (min.x > p.x) min.x = p.x;
			if (max.x < p.x) max.x = p.x;

			if (min.y > p.y) min.y = p.y;
			if (max.y < p.y) max.y = p.y;

			if (min.z > p.z) min.z = p.z;
			if (max.z < p.z) max.z = p.z;
		}
	}

	/// <summary>
	/// Returns the one shared buffer, so copy the corners before the next call overwrites them.
	/// Each corner is transformed as a point, translation included.
	/// </summary>
	public static Vector3[] GetCorners(Matrix4x4 matrix, Vector3 min, Vector3 max)
	{
		BoundsCorners[0].Set(min.x, min.y, min.z);
		BoundsCorners[1].Set(max.x, min.y, min.z);
		BoundsCorners[2].Set(min.x, max.y, min.z);
		BoundsCorners[3].Set(max.x, max.y, min.z);
		BoundsCorners[4].Set(min.x, min.y, max.z);
		BoundsCorners[5].Set(max.x, min.y, max.z);
		BoundsCorners[6].Set(min.x, max.y, max.z);
		BoundsCorners[7].Set(max.x, max.y, max.z);

		for (int i = 0; i < BoundsCorners.Length; i++)
		{
			BoundsCorners[i] = matrix.MultiplyPoint3x4(BoundsCorners[i]);
		}

		return BoundsCorners;
	}

	/// <summary>
	/// Positions come from the whole mesh, but indices and topology come from one submesh. Optional
	/// channels are read only when the mesh's vertex layout declares them.
	/// </summary>
	public void Read(Mesh mesh, int subMesh = 0)
	{
		using var vertexAttributes = PooledList<VertexAttributeDescriptor>.Acquire();
		mesh.GetVertexAttributes(vertexAttributes);
		Clear(mesh.GetTopology(subMesh), vertexAttributes);
		mesh.GetVertices(Vertices);
		mesh.GetIndices(Indices, subMesh);
		if (HasNormals)
		{
			mesh.GetNormals(Normals);
		}
		if (HasColors)
		{
			mesh.GetColors(Colors);
		}
		if (HasUV0s)
		{
			mesh.GetUVs(0, UV0s);
		}
		if (HasUV1s)
		{
			mesh.GetUVs(1, UV1s);
		}
	}

	public void MoveVertices(Vector3 move)
	{
		MoveVertices(0, Vertices.Count, move);
	}

	public void MoveVertices(int start, int count, Vector3 move)
	{
		MoveVertices(Vertices, start, count, move);
		Bounds = null;
	}

	public static void MoveVertices(List<Vector3> vertices, int start, int count, Vector3 move)
	{
		int end = start + count;
		for (int i = start; i < end; i++)
		{
			vertices[i] += move;
		}
	}

	public void RotateVertices(Quaternion rotate)
	{
		RotateVertices(0, Vertices.Count, rotate);
	}

	/// <summary>
	/// Rotates about the origin; normals are not changed.
	/// </summary>
	public void RotateVertices(int start, int count, Quaternion rotate)
	{
		int end = start + count;
		for (int i = start; i < end; i++)
		{
			Vertices[i] = rotate * Vertices[i];
		}
		Bounds = null;
	}

	/// <summary>
	/// Appends copies to each kept list without adding indices. The loop bound is fixed before the
	/// list grows, so only the original range is read.
	/// </summary>
	public void DuplicateVertices(int start, int count)
	{
		int end = start + count;
		for (int i = start; i < end; i++)
		{
			Vertices.Add(Vertices[i]);
		}

		if (HasNormals)
		{
			for (int i = start; i < end; i++)
			{
				Normals.Add(Normals[i]);
			}
		}

		if (HasColors)
		{
			for (int i = start; i < end; i++)
			{
				Colors.Add(Colors[i]);
			}
		}

		if (HasUV0s)
		{
			for (int i = start; i < end; i++)
			{
				UV0s.Add(UV0s[i]);
			}
		}

		if (HasUV1s)
		{
			for (int i = start; i < end; i++)
			{
				UV1s.Add(UV1s[i]);
			}
		}

		Bounds = null;
	}

	public void DuplicateVertices()
	{
		DuplicateVertices(0, Vertices.Count);
	}

	public void DuplicateAndMove(int vertexStart, int vertexCount, int indexStart, int indexCount, Vector3 move)
	{
		// Offset maps a source vertex to its copy: with 10 vertices and vertexStart 2 it is 8, so
		// copied index 3 becomes 11, which is where vertex 3's copy lands.
		int offset = Vertices.Count - vertexStart;
		int end = vertexStart + vertexCount;

		for (int i = vertexStart; i < end; i++)
		{
			Vertices.Add(Vertices[i] + move);
		}

		if (HasNormals)
		{
			for (int i = vertexStart; i < end; i++)
			{
				Normals.Add(Normals[i]);
			}
		}

		if (HasColors)
		{
			for (int i = vertexStart; i < end; i++)
			{
				Colors.Add(Colors[i]);
			}
		}

		if (HasUV0s)
		{
			for (int i = vertexStart; i < end; i++)
			{
				UV0s.Add(UV0s[i]);
			}
		}

		if (HasUV1s)
		{
			for (int i = vertexStart; i < end; i++)
			{
				UV1s.Add(UV1s[i]);
			}
		}

		end = indexStart + indexCount;
		for (int i = indexStart; i < end; i++)
		{
			Indices.Add(Indices[i] + offset);
		}

		Bounds = null;
	}

	public void DuplicateAndMove(Vector3 move)
	{
		DuplicateAndMove(0, Vertices.Count, 0, Indices.Count, move);
	}

	/// <summary>
	/// Copies just the vertices that the index range uses, each one once. The map gives each source
	/// vertex its new slot, so source indices 5, 7, 5 add two vertices and the indices n, n+1, n,
	/// where n is the old vertex count. This builder's own Has flags pick which channels are read
	/// from the source.
	/// </summary>
	public void CopyRangeFrom(MeshBuilder copyFrom, int firstIndex, int indexCount)
	{
		var indexMap = ObjectPool.AcquireDictionary<int, int>();

		int end = firstIndex + indexCount;
		for (int i = firstIndex; i < end; i++)
		{
			int sourceIndex = copyFrom.Indices[i];
			if (indexMap.TryAdd(sourceIndex, Vertices.Count))
			{
				Indices.Add(Vertices.Count);
				Vertices.Add(copyFrom.Vertices[sourceIndex]);
				if (HasNormals)
				{
					Normals.Add(copyFrom.Normals[sourceIndex]);
				}
				if (HasColors)
				{
					Colors.Add(copyFrom.Colors[sourceIndex]);
				}
				if (HasUV0s)
				{
					UV0s.Add(copyFrom.UV0s[sourceIndex]);
				}
				if (HasUV1s)
				{
					UV1s.Add(copyFrom.UV1s[sourceIndex]);
				}
			}
			else
			{
				Indices.Add(indexMap[sourceIndex]);
			}
		}

		ObjectPool.Release(indexMap);
		Bounds = null;
	}

	/// <summary>
	/// Shifts copied indices by offset: with 4 vertices here, firstVertex 10 and indexOffset 0,
	/// source index 12 becomes 6. It also replaces this builder's Has flags with the source's.
	/// </summary>
	public void CopyRangeFrom(MeshBuilder copyFrom, int firstIndex, int indexCount, int firstVertex, int vertexCount, int indexOffset)
	{
		var offset = indexOffset + Vertices.Count - firstVertex;

		var iEnd = firstIndex + indexCount;
		var vEnd = firstVertex + vertexCount;

		var copyIndices = copyFrom.Indices;
		for (int i = firstIndex; i < iEnd; i++)
		{
			Indices.Add(copyIndices[i] + offset);
		}

		var copyHasNormals = HasNormals = copyFrom.HasNormals;
		var copyHasColors = HasColors = copyFrom.HasColors;
		var copyHasUV0s = HasUV0s = copyFrom.HasUV0s;
		var copyHasUV1s = HasUV1s = copyFrom.HasUV1s;
		var copyVertices = copyFrom.Vertices;
		var copyNormals = copyFrom.Normals;
		var copyColors = copyFrom.Colors;
		var copyUV0s = copyFrom.UV0s;
		var copyUV1s = copyFrom.UV1s;

		for (int i = firstVertex; i < vEnd; i++)
		{
			Vertices.Add(copyVertices[i]);
			if (copyHasNormals)
			{
				Normals.Add(copyNormals[i]);
			}

			if (copyHasColors)
			{
				Colors.Add(copyColors[i]);
			}

			if (copyHasUV0s)
			{
				UV0s.Add(copyUV0s[i]);
			}

			if (copyHasUV1s)
			{
				UV1s.Add(copyUV1s[i]);
			}
		}

		Bounds = null;
	}

	/// <summary>
	/// Indices are left as they are, so an index at or after firstVertex points at a different
	/// vertex afterwards.
	/// </summary>
	public void RemoveVertices(int firstVertex, int vertexCount)
	{
		Vertices.RemoveRange(firstVertex, vertexCount);
		if (HasNormals)
		{
			Normals.RemoveRange(firstVertex, vertexCount);
		}

		if (HasColors)
		{
			Colors.RemoveRange(firstVertex, vertexCount);
		}

		if (HasUV0s)
		{
			UV0s.RemoveRange(firstVertex, vertexCount);
		}

		if (HasUV1s)
		{
			UV1s.RemoveRange(firstVertex, vertexCount);
		}

		Bounds = null;
	}

	public override string ToString()
	{
		return $"{nameof(MeshBuilder)}(Topology {Topology}, Vertices {Vertices.Count}, Indices {Indices.Count})";
	}

	public string DeepToString()
	{
		return $"{nameof(MeshBuilder)}:" +
		       $"\n - {nameof(Topology)}: {Topology}" +
		       $"\n - {nameof(Indices)}: {Indices.DeepToString()}" +
		       $"\n - {nameof(Vertices)}: {Vertices.DeepToString()}" +
		       $"\n - {nameof(Normals)}: {Normals.DeepToString()}" +
		       $"\n - {nameof(Colors)}: {Colors.DeepToString()}" +
		       $"\n - {nameof(UV0s)}: {UV0s.DeepToString()}" +
		       $"\n - {nameof(UV1s)}: {UV1s.DeepToString()}";
	}
}
