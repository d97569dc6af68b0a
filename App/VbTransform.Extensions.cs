/*
 * Converts whole VbTransforms to and from Unity. Position and rotation are converted separately,
 * and the rotation conversion is always given the universe position of the same point.
 * Transform-based reads and writes go directly to the CoordinateConverter singleton.
 */
using Unity.Mathematics;
using UnityEngine;

public static class VbTransformExtensions
{
	/// <summary>
	/// Gives the same result as ToWorld below, but computes the universe position once and reuses
	/// it for the rotation.
	/// </summary>
	public static void ToUnity(this VbTransform transform, out Vector3 unityPosition, out Quaternion unityRotation)
	{
		unityPosition = transform.Position.ToWorldPosition();
		var universePosition = transform.Position.ToUniversePosition();
		unityRotation = transform.Rotation.ToWorldRotation(universePosition);
	}
	public static VbTransform From(this Vector3 unityPosition) => new(unityPosition.ToVbPosition(), VbRotation.Default);
	public static VbTransform From(Vector3 unityPosition, quaternion unityRotation)
	{
		// Computed first so that the position and rotation conversions both use the same point.
		double3 universePosition = CoordinateConversionExtensions.ToUniversePosition(unityPosition);
		var p = universePosition.ToVbPosition();
		var r = unityRotation.ToVbRotation(universePosition);
		return new(p, r);
	}

	public static VbTransform From(this IHasTransform from) => From(from.transform);
	public static VbTransform From(this Component from) => From(from.transform);
	public static VbTransform From(this Transform from)
	{
		// A null Transform, including a destroyed Unity object, yields a default VbTransform and
		// skips the converter.
		if (from == null) return new VbTransform();
		return CoordinateConverter.Instance.WorldToVb(from);
	}

	public static void ToWorld(this VbTransform transform, out Vector3 worldPosition, out Quaternion worldRotation)	
	{
		worldPosition = transform.Position.ToWorldPosition();
		worldRotation = transform.Rotation.ToWorldRotation(transform.Position.ToUniversePosition());
	}

	public static void Apply(this VbTransform transform, Component to, bool immediate = true) => Apply(transform, to.transform, immediate);
	public static void Apply(this VbTransform transform, IHasTransform to, bool immediate = true) => Apply(transform, to.transform, immediate);
	public static void Apply(this VbTransform transform, Transform to, bool immediate = true) => CoordinateConverter.Instance.Apply(transform, to, immediate);
}
