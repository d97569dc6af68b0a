using Unity.Mathematics;

using UnityEngine;

using static Unity.Mathematics.math;


public static class SplineUtilities
{
	/// <summary>
	/// Traverses path from a to b at t%, with obtuse curvature
	/// </summary>
	/// <returns></returns>
	public static double3 CubicHermiteSpline(double t, double3? firstPos, double3 startPos, double3 endPos, double3? lastPos)
	{
		// End values return exactly; coincident start and end return startPos whatever the
		// neighbours.
		if(t == 0) return startPos;
		if(t == 1) return endPos;
		if(startPos.Equals(endPos)) return startPos;
		
		// With a neighbour the tangent is half the span across that end, as in Catmull-Rom;
		// without one it is endPos minus startPos.
		double3 tangentA = firstPos.HasValue ? (endPos   - firstPos.Value) * 0.5d
													: endPos - startPos;
		// At t = 0.5 the weights are 0.5, 0.125, 0.5 and -0.125, giving the midpoint plus
		// (tangentA - tangentB) / 8.
		double3 tangentB = lastPos.HasValue  ? (lastPos.Value - startPos)  * 0.5d
													: endPos - startPos;     //Make first end parabolic towards next point.

		//Equation found on Wikipedia, directly translated.
		return (2 * t * t * t -  3 * t * t +      1) * startPos
			+  (    t * t * t - 2 * t * t +      t) * tangentA
			+ (-2 * t * t * t +  3 * t * t        ) * endPos
			+  (    t * t * t -      t * t        ) * tangentB;
	}
	/// <summary>
	/// Traverses path from a to b at t%, with obtuse curvature
	/// </summary>
	/// <returns></returns>
	public static Vector3 CubicHermiteSpline(float t, Vector3? firstPos, Vector3 startPos, Vector3 endPos, Vector3? lastPos)
	{
		// Float version of the same curve for Vector3.
		if(t == 0) return startPos;
		if(t == 1) return endPos;
		if(startPos.Equals(endPos)) return startPos;
		
		Vector3 tangentA = firstPos.HasValue ? (endPos   - firstPos.Value) * 0.5f
													: endPos - startPos;
		Vector3 tangentB = lastPos.HasValue  ? (lastPos.Value - startPos)  * 0.5f
													: endPos - startPos;     //Make first end parabolic towards next point.

		//Equation found on Wikipedia, directly translated.
		return (2 * t * t * t -  3 * t * t +      1) * startPos
			+  (    t * t * t - 2 * t * t +      t) * tangentA
			+ (-2 * t * t * t +  3 * t * t        ) * endPos
			+  (    t * t * t -      t * t        ) * tangentB;
	}
}
