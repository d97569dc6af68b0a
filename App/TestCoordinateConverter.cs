using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Implementation of <see cref="CoordinateConverter"/> that doesn't depend on Mapbox GIS
/// or Unity HP Origin and is useful for coordinate conversion testing.
/// It leaves the XYZ handedness difference in-place and doesn't offset the position.
/// </summary>
public class TestCoordinateConverter : CoordinateConverter
{
  /// <summary>
  /// No root transform exists, and SetHPParent does nothing.
  /// </summary>
  public override Transform RootTransform => null;

  public override void SetHPParent(Transform transform, bool worldPositionStays)
  {
  }

  /// <summary>
  /// Universe and world positions are identical, apart from the double to float narrowing.
  /// </summary>
  public override double3 ToUniversePosition(Vector3 worldPosition) => new(worldPosition);

  public override Vector3 ToWorldPosition(double3 universePosition)
    => universePosition.ToVector3();

  public override VbPosition ToVbPosition(Vector3 worldPosition)
    => new(worldPosition.x, worldPosition.y, worldPosition.z);

  public override VbPosition ToVbPosition(double3 universePosition)
    => new(universePosition.x, universePosition.y, universePosition.z);

  /// <summary>
  /// Longitude, latitude and altitude map straight to x, y and z with no projection.
  /// </summary>
  public override Vector3 ToWorldPosition(VbPosition position)
    => new((float) position.Longitude, (float) position.Latitude, (float) position.Altitude);

  public override double3 ToUniversePosition(VbPosition position)
    => new(position.Longitude, position.Latitude, position.Altitude);

  /// <summary>
  /// Angles go to Quaternion.Euler in degrees. The position is ignored, so a rotation gives the
  /// same result everywhere.
  /// </summary>
  public override quaternion ToWorldRotation(VbRotation rotation, double3 position)
    => Quaternion.Euler((float) rotation.Pitch, (float) rotation.Heading, (float) rotation.Roll);

  public override quaternion ToUniverseRotation(VbRotation rotation, double3 position)
    => ToWorldRotation(rotation, position);

  public override VbRotation ToVbRotation(quaternion unityRotation, double3 cartesianPosition)
  {
    var angles = unityRotation.Euler();
    return new(angles.y, angles.x, angles.z);
  }
}
