using UnityEngine;

namespace VALVIDEX.Utility
{
	/// <summary>
	/// Line, ray and triangle geometry helpers.
	/// </summary>
	public static class Trigonometry
	{
		/// <summary>
		/// The closest points between the line through point1 along direction1 and the line through
		/// point2 along direction2. With clampSegment1/2 a line is taken as the segment from its point
		/// to point + direction. False (points left at the line starts) when the lines are parallel.
		/// </summary>
		public static bool ClosestPointsOnTwoLines(Vector3 point1, Vector3 direction1, Vector3 point2, Vector3 direction2, bool clampSegment1, bool clampSegment2, out Vector3 closest1, out Vector3 closest2)
		{
			closest1 = point1;
			closest2 = point2;
			float a = Vector3.Dot(direction1, direction1);
			float b = Vector3.Dot(direction1, direction2);
			float e = Vector3.Dot(direction2, direction2);
			float d = a * e - b * b;
			if (a <= Mathf.Epsilon || e <= Mathf.Epsilon || Mathf.Abs(d) <= 1e-9f * a * e)
				return false;

			Vector3 r = point1 - point2;
			float c = Vector3.Dot(direction1, r);
			float f = Vector3.Dot(direction2, r);
			float s = (b * f - c * e) / d;
			if (clampSegment1) s = Mathf.Clamp01(s);
			float t = (b * s + f) / e;
			if (clampSegment2)
			{
				t = Mathf.Clamp01(t);
				s = (b * t - c) / a;
				if (clampSegment1) s = Mathf.Clamp01(s);
			}

			closest1 = point1 + direction1 * s;
			closest2 = point2 + direction2 * t;
			return true;
		}

		/// <summary>
		/// Where the line through a1 and a2 meets the line through b1 and b2; a1 when they are parallel.
		/// </summary>
		public static Vector2 CalculateLineIntersect2D(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
		{
			Vector2 da = a2 - a1;
			Vector2 db = b2 - b1;
			float cross = da.x * db.y - da.y * db.x;
			if (Mathf.Abs(cross) <= Mathf.Epsilon)
				return a1;
			Vector2 ab = b1 - a1;
			float s = (ab.x * db.y - ab.y * db.x) / cross;
			return a1 + da * s;
		}

		/// <summary>
		/// A uniformly random point inside the triangle abc (UnityEngine.Random).
		/// </summary>
		public static Vector3 RandomInsideTriangle(Vector3 a, Vector3 b, Vector3 c)
		{
			float u = Random.value;
			float v = Random.value;
			if (u + v > 1f)
			{
				u = 1f - u;
				v = 1f - v;
			}
			return a + (b - a) * u + (c - a) * v;
		}

		/// <summary>
		/// How far along the ray the point lies (negative behind its origin).
		/// </summary>
		public static float GetDistanceAlongRay(Ray ray, Vector3 point) => Vector3.Dot(point - ray.origin, ray.direction.normalized);

		/// <summary>
		/// The distance from the point to the ray's line.
		/// </summary>
		public static float GetDistanceRayToPoint(Ray ray, Vector3 point) => Vector3.Cross(ray.direction.normalized, point - ray.origin).magnitude;
	}
}
