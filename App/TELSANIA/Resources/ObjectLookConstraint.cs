/*
 * A look constraint whose direction follows another object found by name under the root.
 * LookDirection is worked out afresh on every read as the unnormalized vector from this object to
 * Target, so it tracks either one moving.
 */
using UnityEngine;

namespace TELSANIA.Resources
{
public class ObjectLookConstraint : LookConstraint
{
  public Transform Target;

  public static ObjectLookConstraint TryAdd(Transform root, GameObject gameObject, string objectName, float weight, Vector3 localForward)
  {
    var target = ResourceConstraintSet.FindRecursive(root, objectName);
    if (target == null)
      return null;

    var result = gameObject.AddComponent<ObjectLookConstraint>();
    result.Weight = weight;
    result.Target = target;
    result.LocalForward = localForward;
    return result;
  }

  public override Vector3 LookDirection => Target.position - transform.position;
}
}
