/*
 * A camera that orbits a target world position. It supports drag to orbit, zoom and orthographic
 * size.
 */
using UnityEngine;

public interface IOrbitCamera : IComponent, IHasTransform {
    Vector3 TargetWorldPosition { get; set; }

    void DragToOrbit(Vector2 pointerDelta);
    void SetTargetVisible(bool isVisible);
	/// <summary>
	/// Places the target from a screen point and returns whether that worked.
	/// </summary>
	bool TrySetTargetScreenPosition(Vector2 screenPosition);
    void Zoom(float delta);
    void SetOrthographicSize(float size);
}
