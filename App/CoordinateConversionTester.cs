/*
 * Round-trip checks for the active CoordinateConverter. A coroutine waits, then converts sample
 * world positions, Vb rotations and world rotations there and back through the extension methods.
 * It compares each result with AssertSimilarity, which throws on a mismatch and so stops the run.
 * Subclasses can delay the checks through WaitForGIS and add universe-rotation checks through
 * VbToUniverseRotation. The game object is deactivated once every check passes.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

/// This generic class can be used to test any CoordinateConverter.
/// Create a Game Object in the main scene and define a new CoordinateConversionTester class for
/// the CoordinateConverter implementation to test. Attach the tester to the Game Object and run the
/// scene. The Debug.Log threshold must be set to Exceptions to detect problems.
public class CoordinateConversionTester : MonoBehaviour
{
  protected virtual IEnumerator Start()
  {
    // Waits one frame before any check, and yields again between each group of checks below.
    yield return null;

    yield return WaitForGIS();

    WorldToUniversePosition(default);
    WorldToUniversePosition(new(1, 2, 3));
    WorldToUniversePosition(new(-100, -200, -300));

    yield return null;

    foreach (var rotation in VbRotations)
    {
      foreach (var position in UniversePositions)
      {
        VbToWorldRotation(rotation, position);
        VbToUniverseRotation(rotation, position);
      }
    }

    yield return null;

    foreach (var position in UniversePositions)
    {
      WorldToVbRotation(default, position);
      WorldToVbRotation(quaternion.EulerZXY(1, 2, 3), position);
      WorldToVbRotation(quaternion.EulerZXY(-100, -200, -300), position);
    }

    // Only reached when no assertion threw, since an exception ends the coroutine.
    gameObject.SetActive(false);
  }

  protected virtual IEnumerator WaitForGIS()
  {
    // Completes at once; override it to hold the checks back until whatever they depend on is
    // ready.
    yield break;
  }

  static void WorldToUniversePosition(Vector3 worldPosition)
  {
    var universePosition = worldPosition.ToUniversePosition();
    var roundTripWorld = universePosition.ToWorldPosition();
    AssertSimilarity(worldPosition, roundTripWorld);

    // A second pass from the returned world position checks that the universe value is stable too,
    // not only the world one.
    var roundTripUniverse = roundTripWorld.ToUniversePosition();
    AssertSimilarity(universePosition, roundTripUniverse);
  }

  static void WorldToVbPosition(Vector3 worldPosition)
  {
    var roundTrip = worldPosition.ToVbPosition().ToWorldPosition();
    AssertSimilarity(worldPosition, roundTrip);
  }

  static void UniverseToVbPosition(double3 universePosition)
  {
    var roundTrip = universePosition.ToVbPosition().ToUniversePosition();
    AssertSimilarity(universePosition, roundTrip);
  }

  static void VbToWorldRotation(VbRotation rotation, double3 universePosition)
  {
    var worldRotation = rotation.ToWorldRotation(universePosition);
    var roundTrip = worldRotation.ToVbRotation(universePosition).ToWorldRotation(universePosition);
    AssertSimilarity(worldRotation, roundTrip);
  }

  /// <summary>
  /// Does nothing here; subclasses can override it to check universe rotations.
  /// </summary>
  protected virtual void VbToUniverseRotation(VbRotation rotation, double3 universePosition)
  {
  }

  static void WorldToVbRotation(quaternion worldRotation, double3 universePosition)
  {
    var vbRotation = worldRotation.ToVbRotation(universePosition);
    var roundTrip = vbRotation.ToWorldRotation(universePosition);
    // A wrapAt of 1 lets a component differ by up to 1 plus the tolerance.
    AssertSimilarity(worldRotation, roundTrip, 1);
  }

  static readonly double3[] UniversePositions =
  {
    new(10, 20, 30), new(-100, -200, -300), new(10000, 20000, 30000)
  };

  static readonly VbRotation[] VbRotations =
  {
    default, new(1, 2, 3), new(100, 200, 300)
  };

  /// <summary>
  /// Compares the public instance fields of a and b. Float, double and int fields are compared
  /// numerically and float4 fields recursively, so quaternion is checked through its value field;
  /// other field types are not compared.
  /// </summary>
  protected static void AssertSimilarity<T>(T a, T b, float wrapAt = 0, [CallerMemberName] string callerName = null) {
    var fields = typeof (T).GetFields(
        System.Reflection.BindingFlags.Instance |
        System.Reflection.BindingFlags.Public
    );
    if (fields.Length == 0)
    {
      throw new ArgumentException($"'{typeof(T).Name}' has no fields.");
    }

    foreach (var field in fields)
    {
      if (field.FieldType == typeof (float)
          || field.FieldType == typeof (double)
          || field.FieldType == typeof (int))
      {
        try
        {
          var fa = Convert.ToSingle(field.GetValue(a));
          var fb = Convert.ToSingle(field.GetValue(b));

          // Tolerance is 10% of the larger magnitude, never below 0.1. For 100 against 105 it is
          // 10.5, so the difference of 5 passes; for 0 against 0.15 it is 0.1, so the check fails.
          var tolerance = Mathf.Max(Mathf.Abs(fa), Mathf.Abs(fb), 1) * 0.1f;
          var difference = Mathf.Abs(fa - fb);
          // With wrapAt set, any difference up to wrapAt plus tolerance passes; for example, 0
          // against 0.95 passes with wrapAt 1.
          if (difference > tolerance && (wrapAt == 0 || difference - wrapAt > tolerance))
          {
            throw new ArgumentException(
              $"{callerName}: '{a}' is not similar to '{b}'");
          }
        }
        catch
        {
          // Logs which field of which type failed before rethrowing, since the thrown message
          // names only the two values.
          Debug.LogError(
            $"{nameof(CoordinateConversionTester)} exception in " + callerName +
            $" on {field.FieldType} {typeof(T).Name}.{field.Name}");
          throw;
        }
      }
      else if (field.FieldType == typeof (float4))
      {
        AssertSimilarity((float4) field.GetValue(a), (float4) field.GetValue(b), wrapAt, callerName);
      }
    }
  }
}
