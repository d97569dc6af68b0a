/*
 * Blends a GameObject's position, rotation or both toward several weighted parent objects. TryAdd
 * reads a mode token and then pairs of parent name and weight. It adds the component when the
 * first parent is found and stores the object's local pose at that moment as its rest pose. Apply
 * rebuilds that rest pose from the real parent each time and then adds each weighted parent's
 * offset to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TELSANIA.Resources
{
public class MultiParentConstraint : MonoBehaviour, IResourceConstraint
{
  public const string TypeName = "Parent";
  
  /// <summary>
  /// The values act as bit flags: PositionAndRotation is 3, which is Position | Rotation, and the
  /// masks in Apply rely on this.
  /// </summary>
  public enum Mode
  {
    None,
    Position,
    Rotation,
    PositionAndRotation,
  }
  
  public readonly struct WeightedParent
  {
    public readonly Transform Parent;
    public readonly float Weight;
    
    public WeightedParent(Transform parent, float weight)
    {
      Parent = parent;
      Weight = weight;
    }
  }
  
  readonly List<WeightedParent> Parents = new();
  Mode _Mode;
  Vector3 _LocalPosition;
  Quaternion _LocalRotation;
  
  public static IResourceConstraint TryAdd(Transform root, GameObject gameObject, StringSpliterator parameters)
  {
    if (!TryParseMode(ref parameters, out var mode))
      return null;

    MultiParentConstraint result = null;
    // Each pass reads a parent name and then its weight, so the tokens must alternate. If any
    // named parent cannot be found, TryAdd returns null for the whole constraint.
    while (parameters.MoveNext())
    {
      string parentName = parameters.Current;
      var parent = ResourceConstraintSet.FindRecursive(root, parentName);
      if (parent == null)
      {
        Debug.LogWarning($"Parent object '{parentName}' not found in '{root.name}'", root);
        return null;
      }
      
      float weight = ResourceConstraintSet.ParseNextWeight(ref parameters);
      if (result == null)
      {
        result = gameObject.AddComponent<MultiParentConstraint>();
        Transform tx = gameObject.transform;
        result._Mode = mode;
        result._LocalPosition = tx.localPosition;
        result._LocalRotation = tx.localRotation;
      }
      
      result.Parents.Add(new (parent, weight));
    }
    
    if (result == null)
      Debug.LogWarning($"Invalid parent object name '{parameters.Source}' in '{gameObject.name}'", gameObject);
    return result;
  }
  
  static bool TryParseMode(ref StringSpliterator parameters, out Mode mode)
  {
    if (parameters.MoveNext())
    {
      switch (parameters.Current)
      {
      case "P":
        mode = Mode.Position;
        return true;
      case "R":
        mode = Mode.Rotation;
        return true;
      case "PR":
      case "RP":
        mode = Mode.PositionAndRotation;
        return true;
      }
    }
    Debug.LogWarning("MultiParentConstraint Mode not specified. The format should be ::Constraint::Parent::Mode where the Mode is P to control Position, R to control Rotation, or PR to control both");
    mode = Mode.None;
    return false;
  }

  public virtual void Apply()
  {
    if ((_Mode & Mode.Position) == Mode.Position)
      ApplyPosition();
    if ((_Mode & Mode.Rotation) == Mode.Rotation)
      ApplyRotation();
  }
  
  public void ApplyPosition()
  {
    var parentPoint = transform.parent.TransformPoint(_LocalPosition);
    var result = parentPoint;
    foreach (var parent in Parents)
    {
      // LerpUnclamped minus the rest point equals Weight times the offset to that parent, and the
      // offsets are summed without normalizing. With the rest point at the origin and parents at
      // (2,0,0) and (0,2,0) at weight 0.5 each, the result is (1,1,0).
      result += Vector3.LerpUnclamped(parentPoint, parent.Parent.position, parent.Weight) - parentPoint;
    }
    transform.position = result;
  }
  public void ApplyRotation()
  {
    var parentRotation = transform.parent.rotation * _LocalRotation;
    var inverseParentRotation = Quaternion.Inverse(parentRotation);
    var result = parentRotation;
    foreach (var parent in Parents)
    {
      // Slerp times the inverse rest rotation gives each parent's weighted turn away from rest.
      // These turns are applied in world space, on the left, in list order, and a weight of 0 adds
      // no turn.
      result = Quaternion.Slerp(parentRotation, parent.Parent.rotation, parent.Weight) * inverseParentRotation * result;
    }
    transform.rotation = result;
  }
}
}
