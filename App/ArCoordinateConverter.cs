/*
 * Converts positions for AR placement. VB coordinates are taken as local offsets in the root
 * transform's frame, anchored at a ground point, while rotations and universe-space conversions go
 * to PreviousInstance. ActivateTemporarily creates one shared instance on first use, re-activates
 * it on later calls, updates GroundPosition each time and returns the converter itself as the
 * IDisposable.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

public class ArCoordinateConverter : CoordinateConverter {
  public static ArCoordinateConverter Instance { get; private set; }
  public Vector3 GroundPosition { get; private set; }

  public static IDisposable ActivateTemporarily(Vector3 groundPosition) {
    // Only one instance is ever created; later calls reuse it.
    if (Instance == null) {
      Instance = new ArCoordinateConverter();
    } else {
      Instance.Activate();
    }

    Instance.GroundPosition = groundPosition;

    return Instance;
  }

  /// <summary>
  /// Longitude, latitude and altitude are used directly as x, y and z, transformed by the root and
  /// offset from the ground. With an identity root, (1,0,0) lands one unit along x from
  /// GroundPosition.
  /// </summary>
  public override Vector3 ToWorldPosition(VbPosition position) {
    return GroundPosition
        + RootTransform.TransformVector(new Vector3(
              (float) position.Longitude,
              (float) position.Latitude,
              (float) position.Altitude));
  }

  public override double3 ToUniversePosition(VbPosition position) {
    return ToWorldPosition(position).ToDouble3();
  }

  /// <summary>
  /// Copies world x, y and z straight into the position fields, with no ground offset or root
  /// transform removed.
  /// </summary>
  public override VbPosition ToVbPosition(Vector3 worldPosition) {
    return new VbPosition(
        worldPosition.x,
        worldPosition.y,
        worldPosition.z);
  }

  public override VbPosition ToVbPosition(double3 universePosition) {
    return new VbPosition(
        universePosition.x,
        universePosition.y,
        universePosition.z);
  }

  /// <summary>
  /// Removes the ground-to-root offset, flips pitch by 180 and subtracts the root's yaw from
  /// heading. C# % keeps the sign, so heading 10 with root yaw 40 gives -30, not 330.
  /// </summary>
  public override VbTransform WorldToVb(Vector3 worldPosition,
      Quaternion worldRotation) {
    Vector3 groundRoot = GroundPosition - RootTransform.position;
    worldPosition -= groundRoot;

    VbTransform vbTransform = VbTransformExtensions.From(worldPosition, worldRotation);
    vbTransform.Rotation.Pitch += 180;
    vbTransform.Rotation.Heading -= RootTransform.eulerAngles.y;
    vbTransform.Rotation.Pitch %= 360;
    vbTransform.Rotation.Heading %= 360;
    return vbTransform;
  }

  /// <summary>
  /// The root comes from the converter that was active before this one.
  /// </summary>
  public override Transform RootTransform => PreviousInstance.RootTransform;

  public override void SetHPParent(Transform transform, bool worldPositionStays) {
    PreviousInstance.SetHPParent(transform, worldPositionStays);
  }

  public override double3 ToUniversePosition(Vector3 worldPosition) {
    return PreviousInstance.ToUniversePosition(worldPosition);
  }

  public override Vector3 ToWorldPosition(double3 universePosition) {
    return PreviousInstance.ToWorldPosition(universePosition);
  }

  public override quaternion ToWorldRotation(VbRotation rotation, double3 position) {
    return PreviousInstance.ToWorldRotation(rotation, position);
  }

  public override quaternion ToUniverseRotation(VbRotation rotation, double3 position) {
    return PreviousInstance.ToUniverseRotation(rotation, position);
  }

  public override VbRotation ToVbRotation(quaternion unityRotation, double3 cartesianPosition) {
    return PreviousInstance.ToVbRotation(unityRotation, cartesianPosition);
  }
}
