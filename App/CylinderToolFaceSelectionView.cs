/*
 * Handles dragging one side face of a cylinder in edit mode by resizing it and regenerating its
 * circle positions. The dragged vertex is paired with the vertex half the list away. In
 * centre-to-edge mode only the dragged side moves and the cylinder's stored position follows the
 * new midpoint. In edge-to-edge mode both sides move in opposite directions.
 */
using System.Collections.Generic;
using UnityEngine;
using static CylinderZoneData;

public class CylinderToolFaceSelectionView : ShapeToolFaceSelectionView
{
    protected override void OnSideFaceTransformed(WorkZoneData polygon, Transform transform, int index, HashSet<int> indices, ref Vector3? movement)
    {
        if (!(polygon is CylinderZoneData cylinder)) return;

        CalculateFaceMovement(polygon, transform, index, out var axis, ref movement);
        if (!movement.HasValue || movement.Value == Vector3.zero) return;

        var positions = polygon.Positions;
        // The opposite index is half the list away, with wrap-around. For example, with 16
        // positions and index 3: 3 − 8 = −5, plus 16 gives 11.
        var indexB = positions.Count / 2;
        var indexA = index - indexB;
        if (indexA < 0) indexA += indexB * 2;

        var pointA = positions[index];
        var pointB = positions[indexA];

        switch (CylinderZoneData.CurrentCircleMode)
        {
            case CircleMode.CenterToEdge:
            default:
                pointA += movement.Value;

                // 编辑圆模型时 修改了对象位置需要对应的修改该对象的Location数据
                var center = (pointA + pointB) * 0.5f; // World center
                // The midpoint is converted from this view's local space to world space before
                // being stored in the cylinder's transform data.
                center = base.transform.TransformPoint(center);
                var centerVb = cylinder.VbTransform;
                centerVb.Position = center.ToVbPosition();
                cylinder.VbTransform = centerVb;
                break;
            case CircleMode.EdgeToEdge:
                pointA += movement.Value;
                pointB -= movement.Value;
                break;
        }

        // The radius is half the new distance between the paired points; GenerateCirclePositions
        // then rebuilds the ring from it.
        cylinder.Radius = Vector3.Distance(pointA, pointB) * 0.5f;

        cylinder.GenerateCirclePositions();
    }
}
