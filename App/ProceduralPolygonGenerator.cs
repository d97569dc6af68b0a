using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Turns a shape outline into a solid mesh with colliders, and sets surface area and, for work
/// zones, volume.
/// </summary>
public static class ProceduralPolygonGenerator
{
	public enum ColliderType
	{
		Single = 0,
		SplitConvex = 1,
		Faces = 2,
		None = 3,
	}


	public static void Generate(IProceduralPolygonShape component, IShapeData shape, ColliderType colliderType)
	{
		var workZone = shape as WorkZoneData;
		// Only work zones have height; other shapes make a flat surface with no top or sides.
		float height = workZone?.Height ?? 0;

		var sanitizedPoints = ObjectPool.AcquireList<Vector3>();

		// Under two distinct points clears the component rather than leaving a stale mesh.
		if (!SanitizePoints(shape.Positions, sanitizedPoints))
		{
			component.Clear();
			return;
		}

		// A negative height moves the outline down and makes the height positive: base y 5 with
		// height -2 gives base y 3 and height 2.
		SanitizePoints(sanitizedPoints, ref height);

		try
		{
			var meshBuilder = ObjectPool.Acquire<MeshBuilder>();
			meshBuilder.Clear();

			BuildPolygonSurfaceMesh(meshBuilder, sanitizedPoints, height, out var isRightSide, out var bottomIndexCount);

			// The point list can be released here because its points were already copied into the
			// builder's vertices.
			ObjectPool.Release(sanitizedPoints);

			var surfaceMesh = component.GetOrCreateMesh();
			meshBuilder.Build(surfaceMesh);

			component.SharedMesh = surfaceMesh;
			// Area uses only the bottom-face indices.
			shape.SurfaceCapacity = MeshUtilities.CalculateArea(meshBuilder.Vertices, meshBuilder.Indices, bottomIndexCount);

			if (workZone != null)
				workZone.Capacity = MeshUtilities.CalculateVolume(meshBuilder.Vertices, meshBuilder.Indices);

			GenerateColliderMeshes(component, surfaceMesh, meshBuilder, isRightSide, bottomIndexCount, colliderType);

			ObjectPool.Release(meshBuilder);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			component.Clear();
		}
	}



	/// <summary>
	/// Drops consecutive duplicate points and a closing point equal to the first; returns false
	/// below two points.
	/// </summary>
	public static bool SanitizePoints(List<Vector3> original, List<Vector3> sanitized)
	{
		if (original.Count < 2)
			return false;

		var first = original[0];
		var previous = first;
		sanitized.Add(previous);

		for (int i = 1; i < original.Count; i++)
		{
			var current = original[i];
			if (current == previous)
				continue;

			previous = current;
			sanitized.Add(current);
		}

		if (sanitized.Count < 2)
			return false;

		if (sanitized[sanitized.Count - 1] == first)
			sanitized.RemoveAt(sanitized.Count - 1);

		return sanitized.Count >= 2;
	}

	public static void SanitizePoints(List<Vector3> points, ref float height)
	{
		if (height >= 0)
			return;

		for (int i = 0; i < points.Count; i++)
		{
			var point = points[i];
			point.y += height;
			points[i] = point;
		}

		height = -height;
	}


	/// <summary>
	/// Given a collection of bottom vertices, generates vertices and triangle indices for the top, bottom and side faces.
	/// </summary>
	/// <param name="mesh">The mesh to write to.</param>
	/// <param name="bottomVertices">The vertices of the bottom of the solid. Will be mutated to generate all vertices.</param>
	/// <param name="height">The height of the solid (-)ve values indicate that the solid is built from top down.</param>
	/// <param name="isRightSide">Whether the bottom face triangles are right-sided or left-sided relative to the normals. Relevant for culling.</param>
	/// <param name="bottomIndexCount">The number of triangle indices in the bottom face.</param>
	private static void BuildPolygonSurfaceMesh(MeshBuilder mesh, List<Vector3> bottomVertices, float height, out bool isRightSide, out int bottomIndexCount)
	{
		mesh.Vertices.AddRange(bottomVertices);
		Triangulator.TriangulateXZ(bottomVertices, mesh.Indices, out isRightSide);
		bottomIndexCount = mesh.Indices.Count;

		// Zero height leaves only the bottom face, so bottomIndexCount equals the index count.
		if (height == 0)
			return;

		// Top face triangles as duplicates of bottom face translated up.

		mesh.DuplicateAndMove(new Vector3(0, height, 0));

		// Duplicate the vertices for the side faces and triangulate them as quads.

		var firstSideIndex = mesh.Vertices.Count;
		mesh.DuplicateVertices();
		Triangulator.TriangulateQuads(0, firstSideIndex, mesh.Indices);
	}



	private static void GenerateColliderMeshes(IProceduralPolygonShape component, Mesh surfaceMesh, MeshBuilder meshBuilder, bool isRightSide, int bottomIndexCount, ColliderType colliderType)
	{
		switch (colliderType)
		{
			case ColliderType.Single:
				component.IsTrigger = true;
				component.IsConvex = true;
				component.SetColliderMesh(surfaceMesh);
				break;
			case ColliderType.SplitConvex:
			default:
				// A triangulation with no bottom indices falls back to face colliders.
				if (bottomIndexCount > 0)
					GenerateSplitConvexColliders(component, meshBuilder, bottomIndexCount);
				else
					GenerateFaceColliders(component, meshBuilder, isRightSide, bottomIndexCount);
				break;
			case ColliderType.Faces:
				GenerateFaceColliders(component, meshBuilder, isRightSide, bottomIndexCount);
				break;
			case ColliderType.None:
				break;
		}
	}

	private static void GenerateSplitConvexColliders(IProceduralPolygonShape component, MeshBuilder meshBuilder, int bottomIndexCount)
	{
		component.IsTrigger = true;
		component.IsConvex = true;
		component.SeparateColliderObjects = false;

		var colliderMeshes = ObjectPool.AcquireList<Mesh>();
		component.GetColliderMeshes(colliderMeshes);

		GenerateSplitConvexMeshes(meshBuilder, bottomIndexCount, colliderMeshes, component.name);
		component.SetColliderMeshes(colliderMeshes);

		ObjectPool.Release(colliderMeshes);
	}
	
	/// <summary>
	/// One convex collider per bottom triangle and its matching top triangle. This relies on top
	/// indices mirroring bottom indices at offset bottomIndexCount.
	/// </summary>
	private static void GenerateSplitConvexMeshes(MeshBuilder mesh, int bottomIndexCount, List<Mesh> meshes, string name)
	{
		// If there are no top or side faces, there is nothing to generate.

		if (mesh.Indices.Count == bottomIndexCount)
		{
			meshes.RemoveAfter(0);
			return;
		}

		// Generate a convex mesh out of each bottom face triangle and its matching top face triangle.

		var quadMeshBuilder = ObjectPool.Acquire<MeshBuilder>();
		int meshIndex = 0;
		for (int i = 0; i < bottomIndexCount; i += 3)
		{
			quadMeshBuilder.Clear();

			// Do not generate the mesh if the top or bottom has an area of 0.

			quadMeshBuilder.Vertices.Add(mesh.Vertices[mesh.Indices[i]]);
			quadMeshBuilder.Vertices.Add(mesh.Vertices[mesh.Indices[i + 1]]);
			quadMeshBuilder.Vertices.Add(mesh.Vertices[mesh.Indices[i + 2]]);

			// Triangles under 0.01 in area are skipped because they would give a degenerate convex
			// collider.
			if (MeshUtilities.AreaOfTriangle(quadMeshBuilder.Vertices[0], quadMeshBuilder.Vertices[1], quadMeshBuilder.Vertices[2]) < 0.01f)
				continue;

			// Add the vertices for the matching top face triangle.

			quadMeshBuilder.Vertices.Add(mesh.Vertices[mesh.Indices[bottomIndexCount + i]]);
			quadMeshBuilder.Vertices.Add(mesh.Vertices[mesh.Indices[bottomIndexCount + i + 1]]);
			quadMeshBuilder.Vertices.Add(mesh.Vertices[mesh.Indices[bottomIndexCount + i + 2]]);

			// Reuse existing mesh if available, else create new one and add it.

			var meshObj = meshes.GetOrAddNew(meshIndex);
			Triangulator.TriangulateQuads(0, quadMeshBuilder.Vertices.Count, quadMeshBuilder.Indices);

			quadMeshBuilder.Build(meshObj);

			meshIndex++;
		}

		ObjectPool.Release(quadMeshBuilder);

		// Pooled meshes beyond the last one used are removed, so the collider count matches the
		// meshes built.
		meshes.RemoveAfter(meshIndex);
	}

	private static void GenerateFaceColliders(IProceduralPolygonShape component, MeshBuilder meshBuilder, bool isRightSide, int bottomIndexCount)
	{
		component.IsTrigger = false;
		component.IsConvex = false;
		component.SeparateColliderObjects = true;

		var colliderMeshes = ObjectPool.AcquireList<Mesh>();
		var colliderPositions = ObjectPool.AcquireList<Vector3>();
		var colliderRotations = ObjectPool.AcquireList<Quaternion>();
		component.GetColliderMeshes(colliderMeshes);

		GenerateFaceMeshes(meshBuilder, isRightSide, bottomIndexCount, colliderMeshes, colliderPositions, colliderRotations, component.name);
		component.SetColliderMeshes(colliderMeshes, colliderPositions, colliderRotations);

		ObjectPool.Release(colliderMeshes);
		ObjectPool.Release(colliderPositions);
		ObjectPool.Release(colliderRotations);
	}

	/// <summary>
	/// Generates a mesh for each 'face' of a polygon (top, bottom and sides), and updates the positions and rotations for each face mesh generated.
	/// </summary>
	/// <param name="mesh">The full input mesh.</param>
	/// <param name="isRightSide">Whether the bottom face triangles are right-sided or left-sided relative to the normals. Relevant for culling.</param>
	/// <param name="bottomIndexCount">The first index in <paramref name="mesh"/> that is associated with a vertex from the top face. Faces before this index are associated with the bottom face.</param>
	/// <param name="meshes">The collection of meshes to generate into. Existing meshes are reused, and <paramref name="positions"/> and <paramref name="rotations"/> will contain parallel entries to each mesh generated.</param>
	/// <param name="positions">The collection of positions to generate into, parallel to <paramref name="meshes"/>. Based on centre of calculated vertices.</param>
	/// <param name="rotations">The collection of rotations to generate into, parallel to <paramref name="meshes"/>.</param>
	private static void GenerateFaceMeshes(MeshBuilder mesh, bool isRightSide, int bottomIndexCount, List<Mesh> meshes, List<Vector3> positions, List<Quaternion> rotations, string name)
	{
		// Each face mesh is centred on its bounds, and that centre becomes the collider position;
		// the lists stay parallel.
		int meshIndex = 0;
		var quadMeshBuilder = ObjectPool.Acquire<MeshBuilder>();
		if (bottomIndexCount > 0)
		{
			// Generate the bottom face mesh.
			quadMeshBuilder.Clear();
			quadMeshBuilder.CopyRangeFrom(mesh, 0, bottomIndexCount);
			var bounds = quadMeshBuilder.CalculateBounds();
			if (bounds != null)
			{
				quadMeshBuilder.MoveVertices(-bounds.Value.center);
				positions.Add(bounds.Value.center);
				rotations.Add(Quaternion.identity);
				var currentMesh = meshes.GetOrAddNew(meshIndex);
				quadMeshBuilder.Build(currentMesh);
				meshIndex++;
			}
		}
		if (bottomIndexCount < mesh.Indices.Count)
		{
			// Generate the top face mesh.
			quadMeshBuilder.Clear();
			quadMeshBuilder.CopyRangeFrom(mesh, bottomIndexCount, bottomIndexCount);
			var topBounds = quadMeshBuilder.CalculateBounds();
			if (topBounds != null)
			{
				quadMeshBuilder.MoveVertices(-topBounds.Value.center);
				positions.Add(topBounds.Value.center);
				rotations.Add(Quaternion.identity);
				var currentMesh = meshes.GetOrAddNew(meshIndex);
				quadMeshBuilder.Build(currentMesh);
				meshIndex++;
			}

			// Split each quad into its own side-face mesh
			for (int i = bottomIndexCount + bottomIndexCount; i < mesh.Indices.Count; i += 6)
			{
				quadMeshBuilder.Clear();
				quadMeshBuilder.CopyRangeFrom(mesh, i, 6);
				var bounds = quadMeshBuilder.CalculateBounds();
				if (bounds != null)
				{
					quadMeshBuilder.MoveVertices(-bounds.Value.center);
					positions.Add(bounds.Value.center);

					// Determine side face rotation
					var horizontalDir = quadMeshBuilder.Vertices[0] - quadMeshBuilder.Vertices[2];
					horizontalDir.y = 0;
					if (horizontalDir == Vector3.zero)
					{
						// Degenerate side face, so use no rotation.
						rotations.Add(Quaternion.identity);
					}
					else
					{
						// Turn the horizontal edge direction by 90 degrees to get the face normal.
						(horizontalDir.z, horizontalDir.x) = (horizontalDir.x, -horizontalDir.z);

						// Faces whose normal is against the triangle indices would otherwise have its normal flipped, so reverse it to compensate.
						if (isRightSide)
							horizontalDir = -horizontalDir;

						var rotation = Quaternion.LookRotation(horizontalDir);

						// Align the face mesh such that it is facing the positive Z axis, since that is what the rotation expects a vertical plane to be facing when directly facing it.
						quadMeshBuilder.RotateVertices(Quaternion.Inverse(rotation));

						rotations.Add(rotation);
					}

					var currentMesh = meshes.GetOrAddNew(meshIndex);
					quadMeshBuilder.Build(currentMesh);
					meshIndex++;
				}
			}
		}
		ObjectPool.Release(quadMeshBuilder);

		meshes.RemoveAfter(meshIndex);
	}
}
