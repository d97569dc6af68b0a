/*
 * While a cylinder has only its two defining points, this view previews the full circle without
 * changing the stored data. It also switches off point and line targeting, so raycasts can only
 * hit faces.
 */
using System.Collections.Generic;
using UnityEngine;

public class CylinderToolView : BasePolygonToolView, ICylinderToolView
{
    protected override bool RebuildShape(IShapeData shape)
    {
        var positions = shape.Positions;
        // Anything other than a two-point cylinder falls through to the plain polygon rebuild.
        if (positions == null || positions.Count != 2 || !(shape is CylinderZoneData circle))
        {
            return base.RebuildShape(shape);
        }

        var oldPositions = positions;
        // A pooled copy takes the generated circle, so the shape's own two-point list is not
        // overwritten.
        var newPositions = ObjectPool.AcquireList<Vector3>();
        newPositions.AddRange(oldPositions);

        try
        {
            circle.Positions = newPositions;

            circle.GenerateCircleFromTwoPoints(CylinderZoneData.CurrentCircleMode);

            base.RebuildShape(circle);
        }
        finally
        {
            // Restoring and releasing in finally keeps the shape's original list and returns the
            // pooled list to the pool even if the rebuild throws.
            circle.Positions = oldPositions;
            ObjectPool.Release(newPositions);
        }
        // The preview path reports success whatever the base rebuild returned.
        return true;
    }

    protected override bool TryGetTargetLine(Ray localRay, int ignoreLastPoints, out ShapeToolRaycastHit target)
    {
        target = ShapeToolRaycastHit.Default;
        return false;
    }

    protected override bool TryGetTargetPoint(Ray localRay, int ignoreLastPoints, out ShapeToolRaycastHit target)
    {
        target = ShapeToolRaycastHit.Default;
        return false;
    }
}
