/*
 * Thin extension wrappers that forward each transform, position and scale call to
 * CoordinateConverter.Instance, so a converter must already be active; with none, each call fails
 * on the null instance.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

public static class CoordinateConversionExtensions
{
  public static void SetHPParent(this Transform transform, bool worldPositionStays = true)
  {
    CoordinateConverter.Instance.SetHPParent(transform, worldPositionStays);
  }

  public static double3 ToUniversePosition(this Vector3 worldPosition)
  {
    return CoordinateConverter.Instance.ToUniversePosition(worldPosition);
  }

  public static Vector3 ToWorldPosition(this double3 universePosition)
  {
    return CoordinateConverter.Instance.ToWorldPosition(universePosition);
  }
  
  public static void SetLocalScale(this Transform transform, Vector3 localScale)
  {
    CoordinateConverter.Instance.SetLocalScale(transform, localScale);
  }
}
