/*
 * Base for constraints that swing a chosen local axis of a GameObject toward a direction. TryAdd
 * reads a name, a weight and an axis, then picks the subclass: a name that parses as a direction
 * gives a fixed world direction, and any other name is looked up as an object under root.
 */
using UnityEngine;

namespace TELSANIA.Resources
{
public abstract class LookConstraint : MonoBehaviour, IResourceConstraint
{
  public const string TypeName = "Look";
  public float Weight { get; protected set; } = 1.0f;

  public Vector3 LocalForward { get; protected set; } = Vector3.forward;

  public abstract Vector3 LookDirection { get; }

  public static IResourceConstraint TryAdd(Transform root, GameObject gameObject, StringSpliterator parameters)
  {
    if (parameters.MoveNext())
    {
      string name = parameters.Current;
      float weight = ResourceConstraintSet.ParseNextWeight(ref parameters);
      // The weight and axis tokens are each consumed in turn, and a missing or unparsable axis
      // falls back to Forward.
      ResourceConstraintSet.TryParseNextDirection(ref parameters, out var direction);
      var forwardVector = direction.ToVector3();
  
      // Target
      LookConstraint result = WorldLookConstraint.TryAdd(gameObject, name, weight, forwardVector);
      if (result != null)
        return result;
  
      result = ObjectLookConstraint.TryAdd(root, gameObject, name, weight, forwardVector);
      if (result != null)
        return result;
    }

    Debug.LogWarning($"Invalid direction or object name '{parameters.Source}' in '{gameObject.name}'", gameObject);
    return null;
  }

  public virtual void Apply()
  {
    var t = transform;
    var localToWorldRotation = t.rotation;
    var localForwardVector = localToWorldRotation * LocalForward;
    // FromToRotation gives the shortest turn from the current world axis onto LookDirection, and
    // Slerp applies Weight of it, so 0 keeps the rotation and 0.5 turns halfway.
    t.rotation = Quaternion.Slerp(
      localToWorldRotation,
      Quaternion.FromToRotation(localForwardVector, LookDirection) * localToWorldRotation,
      Weight);
  }
}
}
