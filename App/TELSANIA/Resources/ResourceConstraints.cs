/*
 * Turns tokens from an object's name into constraint components and runs them. Parse walks the
 * tokens until one matches a constraint TypeName and hands the tokens to that type's TryAdd. The
 * results collect in a set whose Apply runs them in order. The static helpers find objects by name
 * and read weights, floats and directions.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace TELSANIA.Resources
{
public class ResourceConstraintSet : List<IResourceConstraint>
{
  #region Parsing
  public static void Parse(Transform root, StringSpliterator name, Transform transform, ref ResourceConstraintSet constraints)
  {
    // The current token is tested before the first MoveNext. Tokens that match no type, or whose
    // TryAdd returns null, are skipped, and only the first successful constraint is added.
    do
    {
      IResourceConstraint constraint = null;
      if (name == LookConstraint.TypeName)
        constraint = LookConstraint.TryAdd(root, transform.gameObject, name);
      else if (name == OrientationConstraint.TypeName)
        constraint = OrientationConstraint.TryAdd(root, transform.gameObject, name);
      else if (name == MultiParentConstraint.TypeName)
        constraint = MultiParentConstraint.TryAdd(root, transform.gameObject, name);

      if (constraint != null)
      {
        // The set is created lazily, so the caller's reference stays null until some constraint
        // parses.
        constraints ??= new ResourceConstraintSet();
        constraints.Add(constraint);
        return;
      }
    }
    while (name.MoveNext());

    Debug.LogWarning($"Unable to parse constraint '{name.Source}' in '{root.name}'", transform);
  }
  #endregion // Parsing

  #region Constraints
  public void Apply()
  {
    foreach (var constraint in this)
    {
      constraint.Apply();
    }
  }

  public static Transform FindRecursive(Transform parent, string name)
  {
    // Find checks direct children first. The search then goes depth-first through each child in
    // order and returns the first match, or null, and it never matches parent itself.
    var result = parent.Find(name);
    if (result != null)
      return result;
    
    foreach (Transform child in parent)
    {
      result = FindRecursive(child, name);
      if (result != null)
        return result;
    }
    
    return result;
  }
  #endregion //Constraints
  
  #region Util
  public static bool TryParseNextFloat(ref StringSpliterator parameters, out float value, float defaultValue = 0)
  {
    // The token is consumed even when it fails to parse, and InvariantCulture makes "0.5" read the
    // same under any locale.
    if (parameters.MoveNext() && float.TryParse(parameters.Current, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
      return true;
    
    value = defaultValue; 
    return false;
  }
  
  public static float ParseNextWeight(ref StringSpliterator parameters)
  {
    // A missing or non-numeric weight gives 1. Values above 1 are read as percentages, so "50"
    // gives 0.5 while "0.5" stays 0.5.
    if (TryParseNextFloat(ref parameters, out float weight, 1) && weight > 1)
    {
      weight *= 0.01f;
    }
    return weight;
  }
  
  public static bool TryParseNextDirection(ref StringSpliterator parameters, out Direction value, Direction defaultValue = Direction.Forward)
  {
    if (parameters.MoveNext() && DirectionExtensions.TryParse(parameters.Current, out value))
      return true;
    
    value = defaultValue; 
    return false;
  }
  #endregion // Util
}

public interface IResourceConstraint
{
  public void Apply();
}
}
