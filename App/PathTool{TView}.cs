/*
 * Generic path tool that routes mouse and return-key input by mode. In draw mode, clicking the
 * first point closes the loop and right-click backs out step by step. In edit mode, clicking a
 * line inserts a point into it, and the click is then selected. TView selects which view type the
 * tool uses.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

public class PathTool<TView> : ShapeTool
{
    protected override Type ViewType => typeof(TView);

    [CanBeNull] public PathData Path => (PathData)Shape;

    protected override void OnLeftClick(ShapeToolRaycastHit target)
    {
        switch (Mode.Value)
        {
            case ShapeTool.ToolMode.Draw:
                OnLeftClickDrawMode(target);
                break;
            case ShapeTool.ToolMode.Edit:
                OnLeftClickEditMode(target);
                break;
            default:
                throw Unhandled.GetUnhandledException(Mode);
        }
    }

    protected virtual void OnLeftClickDrawMode(ShapeToolRaycastHit target)
    {
        // Only a click on point index 0, and only when closing is allowed, closes the loop; every
        // other click takes the base click handling.
        if (target.type == ShapeToolRaycastHit.TargetType.Point && target.index == 0) // If any point other than the first point is hit, assume a new point is being drawn
        {
            if (CanCloseLoop)
            {
                CloseLoop();

                return;
            }
        }
        base.OnLeftClick(target);
    }

    protected virtual void OnLeftClickEditMode(ShapeToolRaycastHit target)
    {
        if (target.type == ShapeToolRaycastHit.TargetType.Line)
        {
            // The hit is turned into a new point before selection, so the newly inserted point is
            // what gets selected.
            BifurcateTargetLine(ref target);
        }
        References.Selection.Set(target, SelectionType); // Selection
    }

    private void BifurcateTargetLine(ref ShapeToolRaycastHit target)
    {
        target.index++;
        var localPosition = WorldToLocal(target.position);
        Shape.Positions.Insert(target.index, localPosition);
        OnShapeChanged();

        target.type = ShapeToolRaycastHit.TargetType.Point;
    }

    protected override void OnRightClick(ShapeToolRaycastHit target)
    {
        switch (Mode.Value)
        {
            case ShapeTool.ToolMode.Draw:
                // Right-click undoes in order: clear typed input first, then remove the last
                // point, and only with no points left cancel the tool.
                if (References.ContextualInput.HasValue)
                {
                    References.ContextualInput.Clear();
                    return;
                }

                if (Shape.Positions.Count > 0)
                {
                    RemoveLastPoint();
                    return;
                }

                TryCancel();
                break;
            case ShapeTool.ToolMode.Edit:
                References.Selection.Clear();
                break;
            default:
                throw Unhandled.GetUnhandledException(Mode);
        }
    }

    protected override void OnLoopClosed()
    {
        if (IsDrawingNextPoint)
        {
            // A trailing default position is added when another point is still being drawn, before
            // completing.
            Shape.Positions.Add(default);
        }

        CompleteTool();
    }

    public override void RemoveLastPoint()
    {
        if (Shape is PathData path)
        {
            // Removing a point reopens a closed path.
            path.IsClosed = false;
        }

        base.RemoveLastPoint();
    }

    protected override void OnReturnKey(KeyInputEvent keyEvent)
    {
        // The key is consumed whether or not the tool completes. Completion happens on key-up with
        // at least two placed points.
        keyEvent.Use();
        if (keyEvent.Phase == KeyInputPhase.Up && PlacedPointCount >= 2)
        {
            CompleteTool();
        }
    }
}
