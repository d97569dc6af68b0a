/*
 * Extension shorthands that route each conversion between Unity world vectors, double-precision
 * universe positions and VbPosition through the shared CoordinateConverter singleton.
 */
using Unity.Mathematics;
using UnityEngine;

public static class VbPositionExtensions
{
	public static VbPosition ToVbPosition(this Vector3 unityPosition) => CoordinateConverter.Instance.ToVbPosition(unityPosition);
	public static VbPosition ToVbPosition(this double3  universePosition) => CoordinateConverter.Instance.ToVbPosition(universePosition);

	public static Vector3 ToWorldPosition(this VbPosition position) => CoordinateConverter.Instance.ToWorldPosition(position);
	public static double3 ToUniversePosition(this VbPosition position) => CoordinateConverter.Instance.ToUniversePosition(position);

	/// <summary>
	/// immediate defaults to true and is passed unchanged to the converter's Apply.
	/// </summary>
	public static void Apply(this VbPosition position, Transform to, bool immediate = true)
	{
		CoordinateConverter.Instance.Apply(position, to, immediate);
	}
}
