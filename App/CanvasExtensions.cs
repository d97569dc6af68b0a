using UnityEngine;

public static class CanvasExtensions
{
    /// <summary>
    /// The nearest Canvas on this transform or its parents; null when it sits under no canvas.
    /// </summary>
    public static Canvas GetParentCanvas(this Transform transform) => transform.GetComponentInParent<Canvas>();
}
