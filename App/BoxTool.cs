/*
 * Lets the user draw a rectangular box zone in three stages. Two clicks set the length edge from
 * point 0 to point 1. Pointer movement then sets the width, with points 2 and 3 held square to
 * that edge. A further click switches to height drawing. ClampTargetForWidthDrawing applies the
 * perpendicular constraint, ClampBoxShape rewrites points 2 to 4 from the pointer target on each
 * update, and AddPoint moves between stages by point count. While drawing, the list holds a fifth
 * point equal to point 0 that closes the outline, and ValidateShape and CompleteTool trim it back
 * to four.
 */
using System;
using UnityEngine;

public class BoxTool : PolygonTool
{
    protected override Type ViewType => typeof(IBoxToolView);

    public BoxZoneData Box => (BoxZoneData)Shape;

    /// <summary>
    /// True once the width corners exist (three or more points) and height drawing has not begun;
    /// in this state clicks on existing targets give no operation and undo removes the whole width
    /// stage.
    /// </summary>
    public bool IsDrawingWidth => !IsDrawingHeight && Shape != null && Shape.Positions.Count >= 3;

    protected override bool CanEnterEditMode => PlacedPointCount >= 4;

    public override bool IsDrawingHeight
    {
        get => base.IsDrawingHeight;
        set
        {
            base.IsDrawingHeight = value;
            if (value)
                ClampBoxShape();
        }
    }

    protected override bool CanSnapToAngle => false;

    public override bool CanMultiSelect => false;

    /// <summary>
    /// Offset reported to the base tool: 2 while only the length edge exists, 4 once the width
    /// corners have been added.
    /// </summary>
    protected override int LastPositionOffset => Shape.Positions.Count < 4 ? 2 : 4;

    protected override void ValidateShape(IShapeData shape, bool isNew)
    {
        base.ValidateShape(shape, isNew);
        // A count of three is cut to two and a count of five to four, so a shape is either a bare
        // length edge or a four-corner box; zero or one point is left as is.
        if (shape.Positions.Count >= 4)
        {
            shape.Positions.SetCount(4);
        }
        else if (shape.Positions.Count >= 2)
        {
            shape.Positions.SetCount(2);
        }
    }

    protected override void ClampTarget(ref ShapeToolRaycastHit target)
    {
        // With two points the target is pinned to the view's height, which keeps the length edge
        // level.
        if (Shape.Positions.Count == 2)
        {
            target.position.y = View.transform.position.y;
        }
        else if (Shape.Positions.Count > 2)
        {
            // Past two points the target is forced onto the line through point 1 that is square to
            // the length edge, and any contextual input value is applied from point 1 as origin;
            // the base clamp is skipped.
            target.position = ClampTargetForWidthDrawing(target.position, 1);
            if (References.ContextualInput.HasValue)
            {
                var origin = LocalToWorld(Shape.Positions[1]);
                References.ContextualInput.TryClampValue(origin, ref target.position);
            }
            return;
        }
        base.ClampTarget(ref target);
    }

    /// <summary>
    /// Slides a world target along the point 0 to point 1 direction until its projection on that
    /// direction matches point relativeToIndex, then copies that point's height. Example: p0
    /// (0,0,0), p1 (4,0,0), target (5,0,3) give dots 4 and 5, so the target shifts by -1 to
    /// (4,0,3); with index 0 it would become (0,0,3).
    /// </summary>
    private Vector3 ClampTargetForWidthDrawing(Vector3 target, int relativeToIndex)
    {
        target = WorldToLocal(target);
        var widthDir = Shape.Positions[1] - Shape.Positions[0];
        widthDir.Normalize();
        var relativeTo = Shape.Positions[relativeToIndex];
        var relativeDot = Vector3.Dot(relativeTo, widthDir);
        var targetDot = Vector3.Dot(target, widthDir);

        target += widthDir * (relativeDot - targetDot);
        target.y = relativeTo.y;
        target = LocalToWorld(target);
        return target;
    }

    protected override void AddPoint(Vector3 worldPosition)
    {
        switch (Shape.Positions.Count)
        {
            // The length edge is finished, so its length is stored and two points are added at the
            // pointer, giving ClampBoxShape slots for the width corners.
            case 2:
                References.ContextualInput.TryClear();
                Box.Length = Vector3.Distance(Shape.Positions[0], Shape.Positions[1]);
                var relativePosition = WorldToLocal(worldPosition);
                Shape.Positions.Add(relativePosition);
                Shape.Positions.Add(relativePosition);
                Shape.TryCloseLoop(true);
                OnShapeChanged();
                return;
            // Five points means the width stage is active. This click fixes the width as the
            // distance from point 1 to point 2 and starts height drawing, whose setter clamps the
            // shape again.
            case 5:
                References.ContextualInput.TryClear();
                Box.Width = Vector3.Distance(Shape.Positions[1], Shape.Positions[2]);
                IsDrawingHeight = true;
                return;
        }
        base.AddPoint(worldPosition);
    }

    protected override bool StopDrawingHeightRemovesLastPoint => false;

    public override void RemoveLastPoint()
    {
        if (IsDrawingWidth)
        {
            // Undo during width drawing drops every point after the length edge at once, not one
            // at a time.
            Shape.Positions.RemoveRange(2, Shape.Positions.Count - 2);
            References.ContextualInput.TryClear();
            UpdateDrawingPoint();
        }
        else
        {
            base.RemoveLastPoint();
        }
    }

    protected override void UpdateDrawingPoint()
    {
        if (!IsDrawingNextPoint)
            return;

        if (ClampBoxShape())
            return;

        base.UpdateDrawingPoint();
    }

    /// <summary>
    /// Rebuilds the box from the current pointer target. Point 2 is the target, point 3 is the same
    /// target lined up with point 0, and point 4 is a copy of point 0 that closes the outline. With
    /// two or fewer points it returns false, so the base drawing-point logic runs instead.
    /// </summary>
    private bool ClampBoxShape()
    {
        if (Shape.Positions.Count <= 2)
            return false;

        Shape.Positions.SetCount(5);

        var targetPosition = References.PointerTarget.Target.Value.position;

        Shape.Positions[2] = WorldToLocal(targetPosition);
        Shape.Positions[3] = WorldToLocal(ClampTargetForWidthDrawing(targetPosition, 0));
        Shape.Positions[4] = Shape.Positions[0];
        OnShapeChanged();
        return true;
    }

    protected override ShapeToolClickOperation GetPointerTargetOperation(ShapeToolRaycastHit target)
    {
        if (IsDrawingWidth)
            return ShapeToolClickOperation.None;

        return base.GetPointerTargetOperation(target);
    }

    public override bool CanCloseLoop => false;

    public override bool CanCompleteShape => Shape.Positions.Count >= 4 && (Mode == ToolMode.Edit);

    /// <summary>
    /// Length and width are recomputed from the final corners before the closing point is trimmed,
    /// so the stored sizes match the corners as they stand.
    /// </summary>
    public override void CompleteTool()
    {
        if (Shape.Positions.Count < 4)
            return;
        Box.Length = Vector3.Distance(Shape.Positions[0], Shape.Positions[1]);
        Box.Width = Vector3.Distance(Shape.Positions[1], Shape.Positions[2]);
        Shape.Positions.SetCount(4);
        base.CompleteTool();
    }
}
