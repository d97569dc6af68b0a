/*
 * Snapping for shape editing. SnapToWireframe updates a position, nearest position and snapped
 * flag in place from the mouse and a raycast hit. SnapToAngle updates a position in place relative
 * to points a and b.
 */
using VALVIDEX.Utility;
using UnityEngine;

public interface IShapeToolSnapping
{
	IEventfulValue<bool> ShowView { get; }

	void SnapToWireframe(Vector2 mousePosition, VBRaycastHit raycastHit, ref Vector3 position, ref Vector3 nearestPosition, ref bool snapped);
	void SnapToAngle(Vector3 a, Vector3 b, ref Vector3 position);
}
