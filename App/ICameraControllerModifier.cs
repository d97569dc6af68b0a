/*
 * Camera input values: zoom and mouse deltas, plus left and right click flags.
 */
using UnityEngine;

public interface ICameraControllerModifier {
    float ZoomDelta { get; }

    Vector2 MouseDelta { get; }

    bool IsLeftClick { get; }

    bool IsRightClick { get; }
}
