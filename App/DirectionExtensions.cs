/*
 * Parses direction words, with synonyms, into Direction values regardless of case, and maps each
 * Direction to its Unity unit vector.
 */
using System;
using UnityEngine;

public static class DirectionExtensions {
  public static bool TryParse(string text, out Direction value) {
    // Lower-casing lets "Front" and "FRONT" match. Forward, backward, up and down each accept two
    // words, while right and left accept one.
    switch (text.ToLower()) {
      case "forward":
      case "front":
        value = Direction.Forward;
        return true;
      case "backward":
      case "back":
        value = Direction.Backward;
        return true;
      case "up":
      case "top":
        value = Direction.Up;
        return true;
      case "down":
      case "bottom":
        value = Direction.Down;
        return true;
      case "right":
        value = Direction.Right;
        return true;
      case "left":
        value = Direction.Left;
        return true;
      default:
        // On failure value is still set to Forward, so callers must check the return value.
        value = Direction.Forward;
        return false;
    }
  }

  public static Vector3 ToVector3(this Direction value) {
    switch (value) {
      case Direction.Forward:
        return Vector3.forward;
      case Direction.Backward:
        return Vector3.back;
      case Direction.Up:
        return Vector3.up;
      case Direction.Down:
        return Vector3.down;
      case Direction.Right:
        return Vector3.right;
      case Direction.Left:
        return Vector3.left;
      default:
        // Reached only for values outside the six named members, such as cast integers.
        throw new ArgumentException($"Unhandled {nameof(Direction)}: {value}");
    }
  }
}
