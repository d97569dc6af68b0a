/*
 * A look constraint toward a fixed world direction. TryAdd returns null when the name is not a
 * direction, which lets LookConstraint.TryAdd fall back to an object lookup.
 */
using UnityEngine;

namespace TELSANIA.Resources
{
public class WorldLookConstraint : LookConstraint
{
  Vector3 _lookDirection;
  public static WorldLookConstraint TryAdd(GameObject gameObject, string direction, float weight, Vector3 localForward)
  {
    if (!DirectionExtensions.TryParse(direction, out var lookDirection))
      return null;

    var result = gameObject.AddComponent<WorldLookConstraint>();
    result.Weight = weight;
    result._lookDirection = lookDirection.ToVector3();
    result.LocalForward = localForward;
    return result;
  }

  public override Vector3 LookDirection => _lookDirection;
}
}
