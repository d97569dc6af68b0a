/*
 * Polygon tool with two drawing stages: placing the outline points, then dragging or typing a
 * height. IsDrawingHeight is the switch between the stages and only reads true in draw mode.
 * Turning it on closes the loop and turning it off may remove the last point. Height comes from
 * typed contextual input when present, otherwise from projecting the pointer ray onto a vertical
 * plane through the outline. Completion needs at least three placed points, and face colliders are
 * enabled only in edit mode.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;

public class PolygonTool : PathTool<IPolygonToolView>
{
    private bool _isDrawingHeight;

    public WorkZoneData Polygon => (WorkZoneData)Shape;
    public virtual bool IsDrawingHeight
    {
        // Outside draw mode this reads false, even if the field was set.
        get => _isDrawingHeight && Mode.Value == ToolMode.Draw;
        set
        {
            // The field is stored before the side effects run, so a nested set to the same value,
            // for example during CloseLoop, stops at this check.
            if (IsDrawingHeight != value)
            {
                _isDrawingHeight = value;
                if (Mode.Value == ToolMode.Draw)
                {
                    // Next-point drawing is turned off during the height stage and back on when it
                    // ends.
                    IsDrawingNextPoint = !value;
                    if (value)
                    {
                        // Check for clearing existing points when pressing confirm and starting to draw height.
                        References.PointerTarget.Operation.Value = ShapeToolClickOperation.None;
                        CloseLoop();
                    }
                    else if (StopDrawingHeightRemovesLastPoint)
                    {
                        // Leaving the height stage drops the last point unless a subclass turns
                        // this off.
                        RemoveLastPoint();
                    }
                    // Any typed value is discarded when switching stages, so it is not applied to
                    // the wrong stage.
                    References.ContextualInput.TryClear();
                }
            }
        }
    }
    
    protected override bool CanEnterEditMode => PlacedPointCount >= 3;

    /// <summary>
    /// Whether pressing key to stop drawing top height will remove point or not
    /// </summary>
    protected virtual bool StopDrawingHeightRemovesLastPoint => true;

    // View
    public IBasePolygonToolView View => (IBasePolygonToolView)base.View;

    #region Controls
    public PolygonTool()
    {
        // The handler added here is removed in Dispose.
        References.ContextualInput.OnSubmit += OnSubmitContextualInput;
        // Colliders start off; only OnEnterEditMode turns them on.
        View.ProceduralPolygonShape.CollidersEnabled = false;
    }

    public override void Dispose()
    {
        References.TransformGizmo.UnLock();
        References.ContextualInput.OnSubmit -= OnSubmitContextualInput;
        base.Dispose();
    }

    /// <summary>
    /// Submitting a typed value completes the tool, but only during the height stage.
    /// </summary>
    protected virtual void OnSubmitContextualInput(float value)
    {
        if (IsDrawingHeight)
            CompleteTool();
    }

    protected override void OnEnterDrawMode()
    {
        IsDrawingHeight = false;
        // Face colliders stay off while drawing, so raycasts hit points and lines rather than the
        // polygon being drawn.
        View.ProceduralPolygonShape.CollidersEnabled = false;

        // The loop state is set for drawing (false) and the view refreshes only if the call
        // reports a change.
        if (Shape != null && Shape.TryCloseLoop(false))
        {
            OnShapeChanged();
        }

        base.OnEnterDrawMode();
    }

    protected override void OnEnterEditMode()
    {
        IsDrawingHeight = false;
        // Face colliders are enabled so faces can be targeted and selected in edit mode.
        View.ProceduralPolygonShape.CollidersEnabled = true;

        base.OnEnterEditMode();
        if (Shape != null && Shape.TryCloseLoop(true))
        {
            OnShapeChanged();
        }
    }
    #endregion

    #region Update
    protected override void Update()
    {
        // During the height stage the base update is skipped, so pointer movement changes the
        // height instead of placing points.
        if (IsDrawingHeight)
        {
            UpdateDrawHeight();
            return;
        }

        // Base update
        base.Update();
    }

    private void UpdateDrawHeight()
    {
        // Get target height
        var height = TryGetTargetHeight();
        // NaN means no usable height this frame, so the current height is kept.
        if (float.IsNaN(height)) return;

        // Update shapes
        if (Polygon.Height == height) return; // No change

        Polygon.Height = height;
        OnShapeChanged();

        // Update inputs
        if (References.ContextualInput.HasValue == false)
        {
            // The live height is shown only while the user has not typed a value, so typed input
            // is not overwritten.
            References.ContextualInput.SetDisplayValue(height);
        }
    }

    private float TryGetTargetHeight()
    {
        // Try get value from keyboard
        if (References.ContextualInput.HasValue)
        {
            // A typed value always takes precedence over the pointer.
            return References.ContextualInput.Value;
        }

        // With fewer than two positions there is no reference point, so the height is 0.
        if (Shape.Positions.Count < 2) return 0f;

        // Try get value from camera raycast from current pointer position
        // First, get the world-normalised plane on which to calculate the height
        var point0 = Shape.Positions[Shape.Positions.Count - 2];
        // The second-to-last position, in world space, is the base point for the height.
        point0 = LocalToWorld(point0);

        var ray = References.SceneRaycaster.ScreenPointToRay(Input.mousePosition);
        var direction = ray.origin - point0;
        // Flattening the direction makes the plane vertical and turned horizontally towards the
        // camera.
        direction.y = 0f;

        // A zero direction, with the camera straight above the base point, cannot define the
        // plane.
        if (direction == default)
        {
            return float.NaN;
        }

        var plane = new Plane(direction, point0);

        // Second, raycast a straight world-normalised line through the point on that plane
        if (plane.Raycast(ray, out float enter))
        {
            var point = ray.GetPoint(enter);
            var height = point.y - point0.y;
            // The height is measured from the base point and never negative. For example, a base
            // at y 1 and a hit at y 3.5 give 2.5; a hit at y 0.2 gives −0.8, clamped to 0.
            return Mathf.Max(height, 0f);
        }

        return float.NaN;
    }

    protected override ShapeToolClickOperation GetPointerTargetOperation(ShapeToolRaycastHit target)
    {
        if (IsDrawingHeight) return ShapeToolClickOperation.None;
        return base.GetPointerTargetOperation(target);
    }

    protected override void OnLeftClickDrawMode(ShapeToolRaycastHit target)
    {
        if (IsDrawingHeight)
        {
            CompleteTool();
            return;
        }
        base.OnLeftClickDrawMode(target);
    }

    protected override void OnReturnKey(KeyInputEvent keyEvent)
    {
        // In the height stage or edit mode, return completes the tool on key-up. Otherwise it
        // closes the loop when allowed. In any other case the key is left unconsumed.
        if (IsDrawingHeight || Mode.Value == ToolMode.Edit)
        {
            keyEvent.Use();
            if (keyEvent.Phase == KeyInputPhase.Up)
            {
                CompleteTool();
            }
        }
        else if (CanCloseLoop)
        {
            keyEvent.Use();
            if (keyEvent.Phase == KeyInputPhase.Up)
            {
                IsDrawingNextPoint = false; // Bug fix for ending drawing with return key - we can't draw a new point if it was just created with the return key!
                CloseLoop();
            }
        }
    }
    #endregion

    #region Completion and Cancelling
    public override bool CanCompleteShape => PlacedPointCount >= 3;

    public override void CompleteTool()
    {
        // Fewer than three placed points cannot form a polygon, so completion is ignored.
        if (PlacedPointCount < 3) return;
        IsDrawingNextPoint = false;

        // The loop is closed in the drawing sense (false) before handing off to the base
        // completion.
        Shape.TryCloseLoop(false);

        base.CompleteTool();
    }
    #endregion

    #region Drawing
    /// <summary>
    /// Closing the loop with at least three points starts the height stage instead of completing.
    /// </summary>
    protected override void OnLoopClosed()
    {
        if (PlacedPointCount >= 3)
        {
            IsDrawingHeight = true;
        }
    }

    /// <summary>
    /// In the height stage, the first back-out only leaves that stage, which can itself remove a
    /// point through StopDrawingHeightRemovesLastPoint.
    /// </summary>
    public override void RemoveLastPoint()
    {
        if (IsDrawingHeight)
        {
            IsDrawingHeight = false;
        }
        else
        {
            base.RemoveLastPoint();
        }
    }
    #endregion
}
