/*
 * Abstract base for converting between Unity world space, double-precision universe coordinates,
 * and Vb positions and rotations, with one converter active at a time through the static Instance.
 * Constructing a converter activates it and remembers the one it replaced, and Dispose restores
 * that one, forming a simple stack. Subclasses supply the conversions. The virtual Apply methods
 * write converted values onto a Transform through extension calls rather than this object's own
 * methods.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class CoordinateConverter : IDisposable
{
  public static CoordinateConverter? Instance { get; private set; }

  public CoordinateConverter? PreviousInstance { get; private set; }

  public CoordinateConverter()
  {
    Activate();
  }

  public void Activate()
  {
    // Re-activating the current instance keeps PreviousInstance unchanged; otherwise the current
    // one is recorded, so A active and then B constructed gives B.PreviousInstance == A.
    if (Instance == this)
    {
      return;
    }

    PreviousInstance = Instance;
    Instance = this;
  }

  public void Dispose()
  {
    // Only the active converter can restore its predecessor: disposing B restores A, while
    // disposing A while B is active only logs the warning.
    if (Instance == this)
    {
      Instance = PreviousInstance;
      return;
    }

    Debug.LogWarning("Can't dispose CoordinateConverter that isn't currently active.");
  }

  public abstract Transform RootTransform { get; }

  public abstract void SetHPParent(Transform transform, bool worldPositionStays);

  public abstract double3 ToUniversePosition(Vector3 worldPosition);
  public abstract Vector3 ToWorldPosition(double3 universePosition);
  public abstract VbPosition ToVbPosition(Vector3 worldPosition);
  public abstract VbPosition ToVbPosition(double3 universePosition);
  public abstract Vector3 ToWorldPosition(VbPosition position);
  public abstract double3 ToUniversePosition(VbPosition position);

  public abstract quaternion ToWorldRotation(VbRotation rotation, double3 universePosition);
  public abstract quaternion ToUniverseRotation(VbRotation rotation, double3 universePosition);
  public abstract VbRotation ToVbRotation(quaternion worldRotation, double3 universePosition);

  public virtual VbTransform WorldToVb(Vector3 worldPosition, Quaternion worldRotation)
    => VbTransformExtensions.From(worldPosition, worldRotation);

  public virtual VbTransform WorldToVb(Transform transform)
    => WorldToVb(transform.position, transform.rotation);

  public virtual void Apply(VbPosition position, Transform to, bool immediate = true)
  {
    to.position = position.ToWorldPosition();
  }

  public virtual void Apply(VbRotation rotation, Transform to, bool immediate = true)
  {
    // The rotation depends on the target's current universe position, so set the position before
    // applying a rotation.
    var position = to.position.ToUniversePosition();
    to.rotation = rotation.ToWorldRotation(position);
  }

  public virtual void Apply(VbTransform transform, Transform to, bool immediate = true)
  {
    var worldPosition = transform.Position.ToWorldPosition();
    var worldRotation = transform.Rotation.ToWorldRotation(transform.Position.ToUniversePosition());

    // Skips the write when position and rotation already match componentwise within
    // Mathf.Approximately.
    if (Approximately(to.position, worldPosition) && Approximately(to.rotation, (Quaternion)worldRotation))
    {
      return;
    }

    to.SetPositionAndRotation(worldPosition, worldRotation);
  }

  public virtual void SetLocalScale(Transform transform, Vector3 localScale)
  {
    transform.localScale = localScale;
  }

  public static bool Approximately(Vector3 a, Vector3 b)
    => Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z);

  public static bool Approximately(Quaternion a, Quaternion b)
    => Mathf.Approximately(a.x, b.x)
       && Mathf.Approximately(a.y, b.y)
       && Mathf.Approximately(a.z, b.z)
       && Mathf.Approximately(a.w, b.w);

  public static bool Approximately(quaternion a, quaternion b)
    => Mathf.Approximately(a.value.x, b.value.x)
       && Mathf.Approximately(a.value.y, b.value.y)
       && Mathf.Approximately(a.value.z, b.value.z)
       && Mathf.Approximately(a.value.w, b.value.w);
}
