/*
 * Converts vectors, quaternions and bounds between engine types, the Vb types and double3 by
 * copying components one by one. Conversions from double components narrow each value to float,
 * while the reverse direction widens. The NaN checks and bounds conversions build on the same
 * component copies.
 */
using Unity.Mathematics;
using UnityEngine;

public static class VectorExtensions
{
	public static Vector3 ToVector3(this VbVector3 v)	=> new(v.x, v.y, v.z);
	/// <summary>
	/// Narrowing to float loses precision on large coordinates; for example 1000000.123 becomes
	/// about 1000000.125.
	/// </summary>
	public static Vector3 ToVector3(this VbVector3d v)	=> new((float)v.x, (float)v.y, (float)v.z);
	/// <summary>
	/// Narrows each component to float the same way as the VbVector3d overload, with the same
	/// precision loss.
	/// </summary>
	public static Vector3 ToVector3(this double3 v)	=> new((float)v.x, (float)v.y, (float)v.z);

	public static VbVector3 ToVbVector3(this Vector3 v)	=> new(v.x, v.y, v.z);
	public static Quaternion ToQuaternion(this VbQuaternion q)	=> new(q.x, q.y, q.z, q.w);
	public static VbQuaternion ToVbQuaternion(this Quaternion q)	=> new(q.x, q.y, q.z, q.w);
	/// <summary>
	/// Also narrows to float, so large coordinates lose precision here too.
	/// </summary>
	public static VbVector3 ToVbVector3(this VbVector3d v)	=> new((float)v.x, (float)v.y, (float)v.z);
	public static VbVector3 ToVbVector3(this double3 v)	=> new((float)v.x, (float)v.y, (float)v.z);

	/// <summary>
	/// Widening float to double is exact but cannot restore precision already lost in an earlier
	/// narrowing.
	/// </summary>
	public static VbVector3d ToVbVector3d(this Vector3 v) => new(v.x, v.y, v.z);
	public static VbVector3d ToVbVector3d(this VbVector3 v) => new(v.x, v.y, v.z);
	public static VbVector3d ToVbVector3d(this double3 v) => new(v.x, v.y, v.z);

	public static double3 ToDouble3(this Vector3 v)	=> new(v.x, v.y, v.z);
	public static double3 ToDouble3(this VbVector3 v)	=> new(v.x, v.y, v.z);
	public static double3 ToDouble3(this VbVector3d v)	=> new(v.x, v.y, v.z);

	/// <summary>
	/// Components are copied in x, y, z, w order without normalization.
	/// </summary>
	public static VbQuaternion ToVbQuaternion(this float4 q)	=> new(q.x, q.y, q.z, q.w);

	/// <summary>
	/// True if any single component is NaN.
	/// </summary>
	public static bool    IsNaN(this Vector3   v)	=> float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
	public static bool    IsNaN(this VbVector3 v)	=> float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
	/// <summary>
	/// Infinite components do not count; only NaN makes this true.
	/// </summary>
	public static bool    IsNaN(this VbVector3d v)	=> double.IsNaN(v.x) || double.IsNaN(v.y) || double.IsNaN(v.z);
	public static bool    IsNaN(this double3 v)	=> double.IsNaN(v.x) || double.IsNaN(v.y) || double.IsNaN(v.z);

	/// <summary>
	/// Bounds keep center and size, so a 2x2x2 box at origin maps to extents 1 on each axis.
	/// </summary>
	public static Bounds ToUnityBounds(this VbBounds bounds) => new(ToVector3(bounds.Center), ToVector3(bounds.Size));
	/// <summary>
	/// Reads center and size, mirroring ToUnityBounds, rather than min and max.
	/// </summary>
	public static VbBounds ToVbBounds(this Bounds bounds) => new(ToVbVector3(bounds.center), ToVbVector3(bounds.size));
}
