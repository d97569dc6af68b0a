/*
 * Builds a closed box mesh over the part of a camera's frustum behind a screen rectangle, between
 * two depths, in the camera's local space. Every call overwrites static vertex data and assigns
 * it, with fixed triangle indices, to a mesh created on first use.
 */
using UnityEngine;

namespace Lorsania.Unity
{
	public class FrustumVolumeMeshGenerator : IFrustumVolumeMeshGenerator
	{
		private static readonly Vector3[] Vertices = new Vector3[8];

		private static readonly int[] Indices = 
		{
			0, 2, 1, 0, 3, 2, 2, 3, 4, 2, 4, 5, 1, 2, 5, 1, 5, 6, 
			0, 7, 4, 0, 4, 3, 5, 4, 7, 5, 7, 6, 0, 6, 7, 0, 1, 6
		};

		public void Generate(Rect screenArea, Camera camera, ref Mesh mesh)
		{
			Generate(screenArea, camera, camera.nearClipPlane, camera.farClipPlane, ref mesh);
		}

		public void Generate(Rect screenArea, Camera camera, float nearPlane, float farPlane, ref Mesh mesh)
		{
			// Corners go around the rectangle: for (10,20,100,50) the points are (10,20),
			// (110,20), (110,70), (10,70).
			var point = screenArea.position;
			var ray0 = camera.ScreenPointToRay(point);
			point.x += screenArea.width;
			var ray1 = camera.ScreenPointToRay(point);
			point.y += screenArea.height;
			var ray2 = camera.ScreenPointToRay(point);
			point.x -= screenArea.width;
			var ray3 = camera.ScreenPointToRay(point);

			var cameraNearPlane = camera.nearClipPlane;
			// Ray origins lie on the near clip plane, so that distance is subtracted; offsets run
			// along each normalized ray.
			Vertices[0] = ray0.origin + ray0.direction * (nearPlane - cameraNearPlane);
			Vertices[1] = ray1.origin + ray1.direction * (nearPlane - cameraNearPlane);
			Vertices[2] = ray2.origin + ray2.direction * (nearPlane - cameraNearPlane);
			Vertices[3] = ray3.origin + ray3.direction * (nearPlane - cameraNearPlane);

			// Far corners are stored in reverse order to match the winding in Indices.
			Vertices[4] = ray3.origin + ray3.direction * (farPlane - cameraNearPlane);
			Vertices[5] = ray2.origin + ray2.direction * (farPlane - cameraNearPlane);
			Vertices[6] = ray1.origin + ray1.direction * (farPlane - cameraNearPlane);
			Vertices[7] = ray0.origin + ray0.direction * (farPlane - cameraNearPlane);

			var cameraTransform = camera.transform;
			for (int i = 0; i < Vertices.Length; i++) 
				Vertices[i] = cameraTransform.InverseTransformPoint(Vertices[i]);

			if (mesh == null)
			{
				mesh = new Mesh
				{
					name = "Frustum"
				};
			}

			mesh.vertices = Vertices;
			mesh.triangles = Indices;
		}
	}
}
