using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Geometric calculations and validation for meshes.
/// </summary>
public static class MeshUtilities
{
	#region Calculations

	/// <summary>
	/// Calculates the area of a polygon from the cross products of consecutive vertices.
	/// </summary>
	[Obsolete("Pretty sure this won't work in 3D because the surface area will depend on triangulation unless convex")]
	public static float CalculateArea(IList<Vector3> vertices)
	{
		int numTris = vertices.Count;
		Vector3 sum = Vector3.zero;

		for (int i = 0, c = numTris - 1; i < numTris; c = i++)
		{
			sum += Vector3.Cross(vertices[i], vertices[c]);
		}

		sum *= 0.5f;

		return Mathf.Abs(sum.magnitude);
	}

	/// <summary>
	/// Just an overload for the actual CalculateArea function.
	/// </summary>
	public static float CalculateArea(List<Vector3> vertices, List<int> indices)
	{
		return CalculateArea(vertices, indices, indices.Count);
	}

	/// <summary>
	/// Calculates the surface area of a mesh by summing the areas of its triangles.
	/// </summary>
	public static float CalculateArea(List<Vector3> vertices, List<int> indices, int indexCount)
	{
		float result = 0f;

		for (int i = 0; i < indexCount; i += 3)
		{
			Vector3 p1 = vertices[indices[i]];
			Vector3 p2 = vertices[indices[i + 1]];
			Vector3 p3 = vertices[indices[i + 2]];

			result += AreaOfTriangle(p1, p2, p3);
		}

		return result;
	}

	/// <summary>
	/// Calculates the area of a triangle specified by 3 vertices.
	/// Utilizes Heron's formula: https://en.wikipedia.org/wiki/Heron%27s_formula
	/// </summary>
	public static float AreaOfTriangle(Vector3 p1, Vector3 p2, Vector3 p3)
	{
		float a = Vector3.Distance(p1, p2);
		float b = Vector3.Distance(p2, p3);
		float c = Vector3.Distance(p3, p1);

		// s is half the perimeter. For sides 3, 4, 5: s = 6, and sqrt(6 * 3 * 2 * 1) = 6.
		float s = 0.5f * (a + b + c);

		return Mathf.Sqrt(s * (s - a) * (s - b) * (s - c));
	}

	/// <summary>
	/// Calculates the volume of a mesh. 
	/// </summary>
	public static float CalculateVolume(List<Vector3> vertices, List<int> indices)
	{
		float result = 0f;

		for (int i = 0; i < indices.Count; i += 3)
		{
			Vector3 p1 = vertices[indices[i]];
			Vector3 p2 = vertices[indices[i + 1]];
			Vector3 p3 = vertices[indices[i + 2]];

			result += SignedVolumeOfTriangle(p1, p2, p3);
		}

		// Reversed winding flips the sign of the sum, so only its magnitude is returned. Only a
		// closed surface makes the sum a volume.
		return Mathf.Abs(result);
	}

	/// <summary>
	/// Calculates the signed volume of a triangle.
	/// </summary>
	public static float SignedVolumeOfTriangle(Vector3 p1, Vector3 p2, Vector3 p3)
	{
		float v321 = p3.x * p2.y * p1.z;
		float v231 = p2.x * p3.y * p1.z;
		float v312 = p3.x * p1.y * p2.z;
		float v132 = p1.x * p3.y * p2.z;
		float v213 = p2.x * p1.y * p3.z;
		float v123 = p1.x * p2.y * p3.z;

		return (1.0f / 6.0f) * (-v321 + v231 + v312 - v132 - v213 + v123);
	}

	#endregion

	#region Validation

	/// <summary>Checks if a mesh is valid</summary>
	public static bool IsValidCollider(this Mesh mesh)
	{
		if (mesh.vertexCount < 3) return false;
		// Rejects only when the size is zero on all three axes; a flat mesh passes.
		if (mesh.bounds.size == Vector3.zero) return false;
		return true;
	}

	#endregion
}
