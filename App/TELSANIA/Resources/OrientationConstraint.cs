/*
 * Sets a GameObject's world rotation from one or two target objects. TryAdd reads a first target
 * name, a weight and an optional second target name under root, and it records the local rotation
 * at that moment. With one target, Apply blends from that recorded pose toward the target. With
 * two targets, it blends between them.
 */
using UnityEngine;

namespace TELSANIA.Resources
{
public class OrientationConstraint : MonoBehaviour, IResourceConstraint
{
  public const string TypeName = "Orient";
  public float Weight { get; private set; }
  public Transform Target1 { get; private set; }
  public Transform Target2 { get; private set; }
  public Quaternion StartingLocalRotation { get; private set; }
  
  public static IResourceConstraint TryAdd(Transform root, GameObject gameObject, StringSpliterator parameters)
  {
    if (!parameters.MoveNext())
    {
      LogInvalidObjectName((string)parameters, parameters.Source, root);
      return null;
    }
    var target1 = ResourceConstraintSet.FindRecursive(root, (string)parameters);
    if (target1 == null)
    {
      LogInvalidObjectName((string)parameters, parameters.Source, root);
      return null;
    }
    // This always consumes the token after the first target, whether it is numeric or not, so a
    // second target must be the third token.
    var weight = ResourceConstraintSet.ParseNextWeight(ref parameters);
    Transform target2 = null;
    if (parameters.MoveNext())
    {
      target2 = ResourceConstraintSet.FindRecursive(root, (string)parameters);
      if (target2 == null)
      {
        LogInvalidObjectName((string)parameters, parameters.Source, root);
        return null;
      }
    }
    
    var result = gameObject.AddComponent<OrientationConstraint>();
    result.Weight = weight;
    result.Target1 = target1;
    result.Target2 = target2;
    // This is captured after AddComponent, so it holds the pose from before this constraint first
    // applies.
    result.StartingLocalRotation = result.transform.localRotation;
    return result;
  }
  private static void LogInvalidObjectName(string name, string fullName, Transform root)
  {
    Debug.LogWarning($"Invalid object name '{name}' in '{fullName}' under root '{root.name}'", root);
  }
  
  public virtual void Apply()
  {
    var transform = this.transform;
    // Exact full weight copies Target2 when it is set, otherwise Target1.
    if (Weight == 1f)
    {
      transform.rotation = (Target2 != null ? Target2 : Target1).rotation;
      return;
    }
      
    if (Target2 == null)
    {
      // The rest pose is rebuilt from the current parent rotation, so it follows the parent. A
      // weight of 0.25 moves a quarter of the way to Target1.
      var startingRotation = transform.parent.rotation * StartingLocalRotation;
      transform.rotation = Quaternion.Slerp(startingRotation, Target1.rotation, Weight);
      return;
    }
      
    // Weight 0 gives Target1 and weight 1 gives Target2; weight 1 is handled above.
    transform.rotation = Quaternion.Slerp(Target1.rotation, Target2.rotation, Weight);
  }
}
}
