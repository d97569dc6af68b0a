/*
 * Rotation counterparts of the position extensions, each delegating to the CoordinateConverter
 * singleton.
 */
using Unity.Mathematics;
using UnityEngine;

public static class VbRotationExtensions
{
	/// <summary>
	/// Each rotation conversion also takes the object's universe position, which is passed through
	/// to the converter together with the rotation.
	/// </summary>
	public static quaternion ToWorldRotation(this VbRotation rotation, double3 universePosition) => CoordinateConverter.Instance.ToWorldRotation(rotation, universePosition);
	public static quaternion ToUniverseRotation(this VbRotation rotation, double3 universePosition) => CoordinateConverter.Instance.ToUniverseRotation(rotation, universePosition);

	public static VbRotation ToVbRotation(this quaternion worldRotation, double3 universePosition) => CoordinateConverter.Instance.ToVbRotation(worldRotation, universePosition);

	public static void Apply(this VbRotation rotation, Transform to, bool immediate = true)
	{
		CoordinateConverter.Instance.Apply(rotation, to, immediate);
	}

	/// <summary>
	/// Casts to Unity's Quaternion to read its Euler angles in degrees.
	/// </summary>
	public static Vector3 Euler(this quaternion rotation) => ((Quaternion)rotation).eulerAngles;
}
