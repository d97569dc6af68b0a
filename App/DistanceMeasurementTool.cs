using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// A tool for placing a measurement line between two points and getting the distance
/// </summary>
public class DistanceMeasurementTool : PathTool<IPathToolView>
{
    // Draw and edit mode controls
    protected override void OnEnterDrawMode()
    {
        // Drawing keeps only the first position (index 0); the end point is drawn again.
        Shape?.Positions.RemoveAfter(1);
        base.OnEnterDrawMode();
    }

    protected override void OnEnterEditMode()
    {
        // A default end position is added as a placeholder, to be set as the next drawn point.
        Shape?.Positions.Add(default); // Add an ending position to draw from
        base.OnEnterEditMode();
    }

    // Drawing
    protected override void ClampTarget(ref ShapeToolRaycastHit target)
    {
        if (target.type == ShapeToolRaycastHit.TargetType.Line)
        {
            // Force the last point to snap directly onto the world
            // (pure snap to a line is unintuitive - normally lines update their end points as you draw them)
            target.type = ShapeToolRaycastHit.TargetType.None;
        }

        base.ClampTarget(ref target);
    }

    protected override void AddPoint(Vector3 point)
    {
        // Any click adds a point only while fewer than two are placed, and then tries to finish;
        // it completes only once two points exist.
        if (PlacedPointCount < 2)
        {
            base.AddPoint(point);
        }

        CompleteTool();
    }

    public override void CompleteTool()
    {
        // Remove any lines
        while (PlacedPointCount > 2) // This leaves a trailing temporary end point
        {
            Shape.Positions.RemoveAt(Shape.Positions.Count - 1);
        }
        if (PlacedPointCount == 2)
        {
            base.CompleteTool();
        }
    }

    protected override Vector3 GetDesiredPivotPoint()
    {
        return Shape.Positions[0];
    }
}
