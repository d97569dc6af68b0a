/*
 * Draws a cylinder in three clicks: a first point, a second point that fixes the base circle, then
 * a height. The first point is kept in world space in _firstWorldPosition so that backing out of
 * the height stage can restart the circle from it. While two positions exist the view renders a
 * preview circle, and clicks, closing the loop and shape completion are blocked until the circle
 * has been generated. In edit mode only faces can be selected. The circle mode decides whether the
 * two points mean centre-to-edge or edge-to-edge.
 */
using System;
using UnityEngine;
using static CylinderZoneData;

public class CylinderTool : PolygonTool
{
    protected override Type ViewType => typeof(ICylinderToolView);
    public CylinderZoneData Cylinder => (CylinderZoneData)Shape;
    /// <summary>
    /// True while exactly the two defining points exist and the height stage has not started.
    /// </summary>
    public bool IsDrawingBaseCircle => !IsDrawingHeight && Shape != null && Shape.Positions.Count == 2;
    protected override bool CanEnterEditMode => PlacedPointCount > 2;
    protected override bool CanSnapToAngle => false;
    public override bool CanMultiSelect => false;

    protected override void OnEnterDrawMode()
    {
        base.OnEnterDrawMode();

        if (Shape.Positions.Count > 0)
        {
            IsDrawingHeight = true;

            // NaN marks an unset first point. When draw mode is re-entered on an existing shape,
            // the point is rebuilt from the first local position.
            if (float.IsNaN(_firstWorldPosition.x))
            {
                _firstWorldPosition = View.transform.TransformPoint(Shape.Positions[0]);
            }
        }
    }

    /// <summary>
    /// 测试光线与对象的交点 并调整交点位置
    /// </summary>
    /// <param name="target"></param>
    protected override void ClampTarget(ref ShapeToolRaycastHit target)
    {
        // While choosing the circle's edge, the target is flattened onto the view's height. Values
        // at or below -10000 leave the target's height as it is.
        if (Shape.Positions.Count == 2)
        {
            var ceilingHeight = View.transform.position.y;
            if (ceilingHeight > -10000f) target.position.y = ceilingHeight;
        }

        base.ClampTarget(ref target);
    }

    /// <summary>
    /// NaN sentinel read by OnEnterDrawMode; it is overwritten when the first point is placed.
    /// </summary>
    private Vector3 _firstWorldPosition = new Vector3(float.NaN, float.NaN, float.NaN);

    /// <summary>
    /// 添加绘制点
    /// </summary>
    /// <param name="worldPosition"></param>
    protected override void AddPoint(Vector3 worldPosition)
    {
        // The position count decides the drawing step. With 0 positions the first point is placed;
        // with 2 the circle is finalised; in every other case CompleteTool runs, and that returns
        // without effect while 2 or fewer positions exist.
        switch (Shape.Positions.Count)
        {
            case 0:
                _firstWorldPosition = worldPosition;
                base.AddPoint(worldPosition);
                break;
            case 2:
                //通过判断当前顶点数量 确认 Cylinder绘制到第二步
                References.ContextualInput.TryClear();

                // Edge-to-edge mode: the circle's centre lies midway between the two points
                if (CurrentCircleMode != CircleMode.CenterToEdge)
                {
                    // Re-center pivot
                    RecenterPivotPoint();
                }

                // 通过两点数据 生成圆模型
                Cylinder.GenerateCirclePositions();

                // Switching to height drawing also goes through PolygonTool's setter, which closes
                // the loop.
                IsDrawingHeight = true;
                OnShapeChanged();
                break;
            default:
                CompleteTool();
                break;
        }
    }

    public override KeyCode[] KeysHandled { get; } =
    {
        //按钮按下 改变圆环中心的模式
        KeyCode.LeftControl, KeyCode.RightControl
    };

    /// <summary>
    /// Alt key events trigger a shape refresh so the preview is redrawn.
    /// </summary>
    public override void OnKeyEvent(KeyInputEvent keyEvent)
    {
        base.OnKeyEvent(keyEvent);

        switch (keyEvent.Key)
        {
            case KeyCode.RightAlt:
            case KeyCode.LeftAlt:
                OnShapeChanged();
                break;
        }
    }

    protected override bool StopDrawingHeightRemovesLastPoint => false;

    /// <summary>
    /// Backing out in steps. From a generated circle, the tool returns to the single first point.
    /// With one or two points, everything is cleared. With none, the tool is cancelled.
    /// </summary>
    public override void RemoveLastPoint()
    {
        DeactivateContextualInput();

        if (Shape.Positions.Count > 2)
        {
            IsDrawingHeight = false;
            Shape.Positions.Clear();
            // The base AddPoint is used on purpose, so this tool's step switch is bypassed.
            base.AddPoint(_firstWorldPosition);
            UpdateDrawingPoint();
        }
        else if (Shape.Positions.Count > 0)
        {
            // The list is cleared directly; the view is refreshed by OnShapeChanged.
            Shape.Positions.Clear();
            OnShapeChanged();
        }
        else
        {
            // No points are left to remove, so the whole tool is cancelled through the controller.
            References.ToolController.CancelTool();
        }
    }

    protected override ShapeToolClickOperation GetPointerTargetOperation(ShapeToolRaycastHit target)
    {
        switch (Mode.Value)
        {
            case ToolMode.Draw:
                // No click operation applies while the base circle's edge is being chosen.
                return IsDrawingBaseCircle ? ShapeToolClickOperation.None : base.GetPointerTargetOperation(target);
            case ToolMode.Edit:
            default:
                // In edit mode only face hits can be selected; points and lines are ignored.
                return target.type != ShapeToolRaycastHit.TargetType.Face ? ShapeToolClickOperation.None : ShapeToolClickOperation.Select;
        }
    }

    public override bool CanCloseLoop => false;
    /// <summary>
    /// Completion is offered only in edit mode, once the circle has been generated.
    /// </summary>
    public override bool CanCompleteShape => Shape.Positions.Count > 2 && Mode == ToolMode.Edit;

    public override void CompleteTool()
    {
        // Completion is ignored until the circle's positions exist, meaning more than the two
        // defining points.
        if (Shape.Positions.Count <= 2)
        {
            return;
        }

        base.CompleteTool();
    }
}
