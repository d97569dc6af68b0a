/*
 * Triangulates simple polygons by ear clipping. Points are reduced to 2D (x and z for 3D input),
 * the signed area gives the winding, and ears are cut until three vertices remain, with the
 * triangle indices appended to the caller's list. Per-thread cached arrays and lists are reused,
 * so each call overwrites _basePoints and _indices on that thread. TriangulateQuads separately
 * builds walls between two vertex rings.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Code relies on being in a plane XZ
/// </summary>
public static class Triangulator
{
	/// <summary>
	/// ThreadStatic fields start null on each thread, which is why every use checks for null and
	/// creates the field.
	/// </summary>
	[ThreadStatic]
	private static int[] _cachedIndices = null;
	
	[ThreadStatic]
	private static List<Vector2> _basePoints = null;

	[ThreadStatic]
	private static List<int> _indices = null;

	public static void Triangulate(List<Vector2> points, List<int> indices, out bool isRightSide)
	{
		int n = points.Count;
		if (n < 3)
		{
			isRightSide = false;
			return;
		}
		
		// Grows to the next power of two, at least 16; for example, n = 20 gives 32.
		if(_cachedIndices == null || _cachedIndices.Length < n)
		{
			const int minCapacity = 16;
			_cachedIndices = new int[Mathf.Max(minCapacity, Mathf.NextPowerOfTwo(n))];
		}
		else Array.Clear(_cachedIndices, 0, _cachedIndices.Length);

		
		float area = CalculateSignedArea(points);
		// A positive shoelace area means counterclockwise in x-y. Clockwise input is read in
		// reverse, so clipping always walks counterclockwise.
		isRightSide = area > 0;

		if (isRightSide)
			for (int v = n - 1; v >= 0; v--) _cachedIndices[v] = v;
		else
			for (int v = 0; v < n; v++) _cachedIndices[v] = n - 1 - v;

		int nv = n;
		// The loop stops after 2·nv attempts in a row without an ear. The early return leaves the
		// indices added so far and skips the reversal.
		int countdown = 2 * nv;

		int t = nv - 1;
		while (nv > 2)
		{
			if (countdown-- <= 0) return;

			// s, t and u are three consecutive positions in the active list, wrapping past nv back
			// to zero.
			int s = t;
			if (s >= nv) s = 0;
			t = s + 1;
			if (t >= nv) t = 0;
			int u = t + 1;
			if (u >= nv) u = 0;

			if (Snip(points, s, t, u, nv, _cachedIndices))
			{
				indices.Add(_cachedIndices[s % _cachedIndices.Length]);
				indices.Add(_cachedIndices[t % _cachedIndices.Length]);
				indices.Add(_cachedIndices[u % _cachedIndices.Length]);

				// Removes ear tip t by shifting the later entries down one place, which shrinks
				// the active list.
				for (int i = t, v = t + 1; v < nv; i++, v++) _cachedIndices[i] = _cachedIndices[v];
				nv--;
				countdown = 2 * nv;
			}
		}

		// Reversing flips the winding of the emitted triangles. It applies to the whole list, so
		// entries the caller had before this call are reordered too.
		indices.Reverse();
	}

	/// <summary>
	/// Shoelace formula: the unit square (0,0),(1,0),(1,1),(0,1) gives 1, and the same points in
	/// clockwise order give -1.
	/// </summary>
	public static float CalculateSignedArea(List<Vector2> points)
	{
		int n = points.Count;
		float area = 0.0f;
		for (int p = n - 1, q = 0; q < n; p = q++)
		{
			Vector2 pval = points[p];
			Vector2 qval = points[q];
			area += pval.x * qval.y - qval.x * pval.y;
		}
		return area * 0.5f;
	}

	private static bool Snip(List<Vector2> points, int u, int v, int w, int count, int[] cachedIndices)
	{
		Vector2 A = points[cachedIndices[u % cachedIndices.Length]];
		Vector2 B = points[cachedIndices[v % cachedIndices.Length]];
		Vector2 C = points[cachedIndices[w % cachedIndices.Length]];

		// Rejects reflex or collinear corners: for a convex turn the cross product must be above
		// float epsilon.
		if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
			return false;

		for (int p = 0; p < count; p++)
		{
			if ((p == u) || (p == v) || (p == w)) continue;
			Vector2 P = points[cachedIndices[p]];

			if (IsInsideTriangle(A, B, C, P)) return false;
		}
		return true;
	}

	/// <summary>
	/// P counts as inside when it lies on the inner side of all three edges, with points on an edge
	/// included.
	/// </summary>
	private static bool IsInsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
	{
		float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
		float cCROSSap, bCROSScp, aCROSSbp;

		ax = C.x - B.x; ay = C.y - B.y;
		bx = A.x - C.x; by = A.y - C.y;
		cx = B.x - A.x; cy = B.y - A.y;
		apx = P.x - A.x; apy = P.y - A.y;
		bpx = P.x - B.x; bpy = P.y - B.y;
		cpx = P.x - C.x; cpy = P.y - C.y;

		aCROSSbp = ax * bpy - ay * bpx;
		cCROSSap = cx * apy - cy * apx;
		bCROSScp = bx * cpy - by * cpx;

		return ((aCROSSbp >= 0f) && (bCROSScp >= 0f) && (cCROSSap >= 0f));
	}

	/// <summary>
	/// Expects two rings of equal length between start and end, first ring then second. For each q
	/// it emits two triangles joining edge q→next on both rings, and the last edge wraps to the
	/// first. With start 0 and end 8: count is 4, and q = 3 joins 3 and 0 with 7 and 4.
	/// </summary>
	public static void TriangulateQuads(int start, int end, List<int> indices)
	{
		int count = (end - start) / 2;
		for (int q = 0; q < count; q++)
		{
			int next = (q + 1) % count;
			indices.Add(start + next);
			indices.Add(start + q + count);
			indices.Add(start + q);
			indices.Add(start + next);
			indices.Add(start + next + count);
			indices.Add(start + q + count);
		}
	}

	/// <summary>
	/// The 2D points go into the thread's shared _basePoints, so a later call on this thread
	/// replaces them.
	/// </summary>
	public static void TriangulateXZ(List<Vector3> vertices, List<int> indices, out bool isRightSide)
	{
		int vertexCount = vertices.Count;
		InitializeList<Vector2>(ref _basePoints, vertexCount);

		for(int i = 0; i < vertexCount; i++)
		{
			var vertex = vertices[i];
			_basePoints.Add(new Vector2(vertex.x, vertex.z));
		}
		
		Triangulate(_basePoints, indices, out isRightSide);
		
	}
	public static Mesh MakeBaseMesh(List<Vector3> vertices)
	{
		int vertexCount = vertices.Count;
		InitializeList<Vector2>(ref _basePoints, vertexCount);
		for(int i = 0; i < vertexCount; i++)
		{
			var vertex = vertices[i];
			_basePoints.Add(new Vector2(vertex.x, vertex.z));
		}
		InitializeList<int>(ref _indices, vertexCount * 2);
		
		Triangulate(_basePoints, _indices, out bool isRightSide);
		
		Mesh mesh = new Mesh();
		mesh.SetVertices(vertices);
		mesh.SetTriangles(_indices, 0);
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	/// <summary>
	/// Reuses a cached list, creating it only when missing, and ensures its capacity.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="list"></param>
	private static void InitializeList<T>(ref List<T> list, int capacity = 0)
	{
		if(list == null) list = new List<T>();
		else list.Clear();
		
		// Rounds the requested capacity up to 16 or to the next power of two; capacity only grows
		// and is never reduced.
		if(list.Capacity < capacity)
		{
			const int minCapacity = 16;
			if(capacity <= minCapacity) capacity = minCapacity;
			else capacity = Mathf.NextPowerOfTwo(capacity);
			
			list.Capacity = capacity;
		}
	}
}
