/*
 * Renders a box tool shape, closing the line into a loop once it has more than two points, and
 * never reports a hit on the shape's lines or points.
 */
using UnityEngine;
using UnityEngine.Events;

public class BoxToolView : BasePolygonToolView, IBoxToolView
{
    protected override bool RebuildShape(IShapeData shape)
    {
        if (!base.RebuildShape(shape))
            return false;
        LineRenderer.loop = shape.Positions.Count > 2;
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
