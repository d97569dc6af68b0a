/*
 * Connects six on/off tool toggles on the shape-tool state to a single tool controller, for box,
 * cylinder and polygon work zones, paths, and distance and surface-area measurements. Each toggle
 * handler starts a shape tool in create mode and passes it two callbacks. The callback that
 * receives a result switches the toggle back off and stores a new item under the active task. The
 * other callback only switches the toggle off. The Edit methods start the same tools preloaded
 * with existing data and save results under that item's GUID. The handlers and Edit methods rely
 * on each other through the toggle events and the early-return guard.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using VALVIDEX.Controller;
using UnityEngine;

public class ShapeToolsController : IShapeToolsController, IDisposable
{
    /// <summary>
    /// Supplies the six toggle values. The constructor subscribes to them and the handlers write
    /// them back.
    /// </summary>
    public readonly IShapeTools ShapeTools;
    public readonly IActiveTask ActiveTask;

    /// <summary>
    /// Shared by every handler and Edit method, which all call SetShapeTool on it and read
    /// CurrentTool from it.
    /// </summary>
    public readonly IToolController ToolController;
    public readonly IWorkZoneDataController WorkZoneDataController;
    public readonly IPathDataController PathDataController;
    public readonly IMeasurementDataController MeasurementDataController;
    public readonly IProjectTimeline ProjectTimeline;

    /// <summary>
    /// Subscribes to the toggle events only after all fields are assigned, because a handler that
    /// runs at once uses ToolController and the data controllers.
    /// </summary>
    public ShapeToolsController(
        IShapeTools shapeTools,
        IActiveTask activeTask,
        IToolController toolController,
        IWorkZoneDataController workZoneDataController,
        IPathDataController pathDataController,
        IMeasurementDataController measurementDataController,
        IProjectTimeline projectTimeline
    )
    {
        ShapeTools = shapeTools;
        ActiveTask = activeTask;
        ToolController = toolController;
        WorkZoneDataController = workZoneDataController;
        PathDataController = pathDataController;
        MeasurementDataController = measurementDataController;
        ProjectTimeline = projectTimeline;
        

        ShapeTools.UsingBoxTool.OnValueChangedTo += OnBoxToggled;
        ShapeTools.UsingCylinderTool.OnValueChangedTo += OnCylinderToggled;
        ShapeTools.UsingPolyTool.OnValueChangedTo += OnPolyToggled;
        ShapeTools.UsingPathTool.OnValueChangedTo += OnPathToggled;

        ShapeTools.UsingDistanceTool.OnValueChangedTo += OnDistanceToggled;
        ShapeTools.UsingAreaTool.OnValueChangedTo += OnSurfaceAreaToggled;
    }

    /// <summary>
    /// Removes exactly the handlers the constructor added. Otherwise the toggle events keep a
    /// reference to this instance, and its handlers keep driving the tool controller after
    /// disposal.
    /// </summary>
    public virtual void Dispose()
    {
        ShapeTools.UsingBoxTool.OnValueChangedTo -= OnBoxToggled;
        ShapeTools.UsingCylinderTool.OnValueChangedTo -= OnCylinderToggled;
        ShapeTools.UsingPolyTool.OnValueChangedTo -= OnPolyToggled;
        ShapeTools.UsingPathTool.OnValueChangedTo -= OnPathToggled;

        ShapeTools.UsingDistanceTool.OnValueChangedTo -= OnDistanceToggled;
        ShapeTools.UsingAreaTool.OnValueChangedTo -= OnSurfaceAreaToggled;
    }

    /// <summary>
    /// Both callbacks turn the toggle off. The result is typed as a box before
    /// WorkZoneDataController.EditBox replaces the zone that has the original GUID, so the stored
    /// item keeps its identity.
    /// </summary>
    public void EditBox(BoxZoneData boxData)
    {
        ToolController.SetShapeTool<BoxTool, BoxZoneData>(
            result =>
            {
                ShapeTools.UsingBoxTool.Value = false;
                if (result is BoxZoneData boxZoneData)
                {
                    WorkZoneDataController.EditBox(boxData.GUID, boxZoneData);
                }
            },
            () =>
            {
                ShapeTools.UsingBoxTool.Value = false;
            },
            boxData,
            true
        );
        // Must come after SetShapeTool. Setting the toggle to true fires OnBoxToggled(true). Once
        // a BoxTool is current, the handler's guard returns early, so this edit session is not
        // replaced by a create session.
        ShapeTools.UsingBoxTool.Value = true;
    }

    /// <summary>
    /// Same flow as EditBox: the tool is started in edit mode with the existing cylinder, and the
    /// saved result keeps cylinderData's GUID.
    /// </summary>
    public void EditCylinder(CylinderZoneData cylinderData)
    {
        ToolController.SetShapeTool<CylinderTool, CylinderZoneData>(
            result =>
            {
                ShapeTools.UsingCylinderTool.Value = false;
                if (result is CylinderZoneData cylinderZoneData)
                {
                    WorkZoneDataController.EditCylinder(cylinderData.GUID, cylinderZoneData);
                }
            },
            () =>
            {
                ShapeTools.UsingCylinderTool.Value = false;
            },
            cylinderData,
            true
        );
        // Set after the tool is running so that OnCylinderToggled's guard sees a CylinderTool and
        // leaves the edit session alone.
        ShapeTools.UsingCylinderTool.Value = true;
    }

    public void EditPoly(PolygonZoneData polygonData)
    {
        ToolController.SetShapeTool<PolygonTool, PolygonZoneData>(
            result =>
            {
                ShapeTools.UsingPolyTool.Value = false;
                if (result is PolygonZoneData polygonZoneData)
                {
                    WorkZoneDataController.EditPolygon(polygonData.GUID, polygonZoneData);
                }
            },
            () =>
            {
                ShapeTools.UsingPolyTool.Value = false;
            },
            polygonData,
            true
        );
        ShapeTools.UsingPolyTool.Value = true;
    }

    /// <summary>
    /// Saves through PathDataController.EditShape rather than the work-zone controller, still keyed
    /// by the original path's GUID.
    /// </summary>
    public void EditPath(PathData pathData)
    {
        ToolController.SetShapeTool<PathTool, PathData>(
            result =>
            {
                ShapeTools.UsingPathTool.Value = false;
                if (result is PathData resultPathData)
                {
                    PathDataController.EditShape(pathData.GUID, resultPathData);
                }
            },
            () =>
            {
                ShapeTools.UsingPathTool.Value = false;
            },
            pathData,
            true
        );
        ShapeTools.UsingPathTool.Value = true;
    }

    /// <summary>
    /// Unlike the zone edits, the result goes to EditDistance without a type check.
    /// </summary>
    public void EditDistance(DistanceMeasurementData distanceData)
    {
        ToolController.SetShapeTool<DistanceMeasurementTool, DistanceMeasurementData>(
            result =>
            {
                ShapeTools.UsingDistanceTool.Value = false;
                MeasurementDataController.EditDistance(distanceData.GUID, result);
            },
            () =>
            {
                ShapeTools.UsingDistanceTool.Value = false;
            },
            distanceData,
            true
        );
        // Raised last so that OnDistanceToggled finds a DistanceMeasurementTool already current
        // and returns without starting a create session.
        ShapeTools.UsingDistanceTool.Value = true;
    }

    /// <summary>
    /// Follows the distance edit flow, saving the unchecked result through EditSurfaceArea under
    /// surfaceAreaData's GUID.
    /// </summary>
    public void EditSurfaceArea(SurfaceAreaMeasurementData surfaceAreaData)
    {
        ToolController.SetShapeTool<AreaMeasurementTool, SurfaceAreaMeasurementData>(
            result =>
            {
                ShapeTools.UsingAreaTool.Value = false;
                MeasurementDataController.EditSurfaceArea(surfaceAreaData.GUID, result);
            },
            () =>
            {
                ShapeTools.UsingAreaTool.Value = false;
            },
            surfaceAreaData,
            true
        );
        ShapeTools.UsingAreaTool.Value = true;
    }

    /// <summary>
    /// Starts a BoxTool in create mode when the toggle turns on. When it turns off, the tool
    /// controller gets isOn false.
    /// </summary>
    private void OnBoxToggled(bool isOn)
    {
        // Turning on while a BoxTool is already current, for example right after EditBox, keeps
        // the running session instead of restarting it as a create session.
        if (isOn && ToolController.CurrentTool is BoxTool)
        {
            // already the tool set we should continue
            return;
        }

        ToolController.SetShapeTool<BoxTool, BoxZoneData>(
            result =>
            {
                // default for bool is false. Turning the toggle off here raises the toggle event
                // again, so this handler runs with isOn false and passes that to SetShapeTool.
                Continue(default);
                if (result is BoxZoneData boxZoneData)
                {
                    ProgrammeTask activeTask = ActiveTask.Value;
                    // The current date and time is clamped against the active task before the zone
                    // is created for that task.
                    ProjectTimeline.ClampCurrentDateTime(activeTask);
                    VBColor32 taskTint = VALVIDEX.Controller.Unity.Colour(activeTask).ToVBColor32();
                    // The name counts existing box zones only. With two box zones already present,
                    // the new one is named Box Zone 3. The tint comes from the active task's
                    // colour, and the zone's task list holds just that task's UniqueId.
                    WorkZoneDataController.CreateBox($"Box Zone {WorkZoneDataController.BoxZones.Count + 1}", taskTint, new() { activeTask.UniqueId }, boxZoneData);
                }
            },
            () =>
            {
                Continue(default);
            },
            isOn: isOn
        );
        // This return separates the handler body from the local Continue function declared after
        // it.
        return;

        //method to simulate the return value
        void Continue(bool b) => ShapeTools.UsingBoxTool.Value = b;
    }

    private void OnCylinderToggled(bool isOn)
    {
        // Keeps a CylinderTool session, such as one opened by EditCylinder, from being restarted
        // when the toggle turns on.
        if (isOn && ToolController.CurrentTool is CylinderTool)
        {
            // already the tool set we should continue
            return;
        }

        ToolController.SetShapeTool<CylinderTool, CylinderZoneData>(
            result =>
            {
                Continue(default);
                if (result is CylinderZoneData cylinderZoneData)
                {
                    ProgrammeTask activeTask = ActiveTask.Value;
                    ProjectTimeline.ClampCurrentDateTime(activeTask);
                    VBColor32 taskTint = VALVIDEX.Controller.Unity.Colour(activeTask).ToVBColor32();
                    // Counts cylinder zones only. With zero existing cylinders, the first is named
                    // Cylinder Zone 1.
                    WorkZoneDataController.CreateCylinder($"Cylinder Zone {WorkZoneDataController.CylinderZones.Count + 1}", taskTint, new() { activeTask.UniqueId }, cylinderZoneData);
                }
            },
            () =>
            {
                Continue(default);
            },
            isOn: isOn
        );
        return;

        //method to simulate the return value
        void Continue(bool b) => ShapeTools.UsingCylinderTool.Value = b;
    }

    private void OnPolyToggled(bool isOn)
    {
        // Same guard as the box handler, checked against PolygonTool.
        if (isOn && ToolController.CurrentTool is PolygonTool)
        {
            // already the tool set we should continue
            return;
        }

        ToolController.SetShapeTool<PolygonTool, PolygonZoneData>(
            result =>
            {
                Continue(default);
                if (result is PolygonZoneData polygonZoneData)
                {
                    ProgrammeTask activeTask = ActiveTask.Value;
                    ProjectTimeline.ClampCurrentDateTime(activeTask);
                    VBColor32 taskTint = VALVIDEX.Controller.Unity.Colour(activeTask).ToVBColor32();
                    // The polygon count is kept apart from the box and cylinder counts, so each
                    // zone kind numbers from 1 independently.
                    WorkZoneDataController.CreatePolygon($"Polygon Zone {WorkZoneDataController.PolygonZones.Count + 1}", taskTint, new() { activeTask.UniqueId }, polygonZoneData);
                }
            },
            () =>
            {
                Continue(default);
            },
            isOn: isOn
        );
        return;

        //method to simulate the return value
        void Continue(bool b) => ShapeTools.UsingPolyTool.Value = b;
    }

    /// <summary>
    /// Same early return for a PathTool that is already current.
    /// </summary>
    private void OnPathToggled(bool isOn)
    {
        if (isOn && ToolController.CurrentTool is PathTool)
        {
            // already the tool set we should continue
            return;
        }

        ToolController.SetShapeTool<PathTool, PathData>(
            result =>
            {
                // The toggle is reset before the result is checked, so a result that is not
                // PathData still turns the tool off.
                Continue(default);
                if (result is PathData resultPathData)
                {
                    ProgrammeTask activeTask = ActiveTask.Value;
                    // Unlike the zones, a path gets no generated name. The colour and the single
                    // task ID are written directly onto the result through its ShapeData view
                    // before PathDataController.Create stores it.
                    ProjectTimeline.ClampCurrentDateTime(activeTask);
                    (resultPathData as ShapeData).Color = VALVIDEX.Controller.Unity.Colour(activeTask).ToVBColor32();
                    (resultPathData as ShapeData).TaskIds = new() { activeTask.UniqueId };
                    PathDataController.Create(resultPathData);
                }
            },
            () =>
            {
                Continue(default);
            },
            isOn: isOn
        );
        return;

        //method to simulate the return value
        void Continue(bool b) => ShapeTools.UsingPathTool.Value = b;
    }

    private void OnDistanceToggled(bool isOn)
    {
        // Leaves a running DistanceMeasurementTool alone when the toggle turns on.
        if (isOn && ToolController.CurrentTool is DistanceMeasurementTool)
        {
            // already the tool set we should continue
            return;
        }

        ToolController.SetShapeTool<DistanceMeasurementTool, DistanceMeasurementData>(
            result =>
            {
                Continue(default);
                ProgrammeTask activeTask = ActiveTask.Value;
                ProjectTimeline.ClampCurrentDateTime(activeTask);
                VBColor32 taskTint = VALVIDEX.Controller.Unity.Colour(activeTask).ToVBColor32();
                // AllMeasurements includes both distances and surface areas. With two distances
                // and one surface area stored, the new one is named Distance 4.
                MeasurementDataController.CreateDistance($"Distance {MeasurementDataController.AllMeasurements.Count + 1}", taskTint, new() { activeTask.UniqueId }, result);
            },
            () =>
            {
                Continue(default);
            },
            isOn: isOn
        );
        return;

        //method to simulate the return value
        void Continue(bool b) => ShapeTools.UsingDistanceTool.Value = b;
    }

    private void OnSurfaceAreaToggled(bool isOn)
    {
        // Keeps a running AreaMeasurementTool session when the toggle turns on.
        if (isOn && ToolController.CurrentTool is AreaMeasurementTool)
        {
            // already the tool set we should continue
            return;
        }

        ToolController.SetShapeTool<AreaMeasurementTool, SurfaceAreaMeasurementData>(
            result =>
            {
                Continue(default);
                ProgrammeTask activeTask = ActiveTask.Value;
                ProjectTimeline.ClampCurrentDateTime(activeTask);
                VBColor32 taskTint = VALVIDEX.Controller.Unity.Colour(activeTask).ToVBColor32();
                // Numbered from the same shared measurement count as distances. With no
                // measurements stored, the result is named Surface Area 1.
                MeasurementDataController.CreateSurfaceArea($"Surface Area {MeasurementDataController.AllMeasurements.Count + 1}", taskTint, new() { activeTask.UniqueId }, result);
            },
            () =>
            {
                Continue(default);
            },
            isOn: isOn
        );
        return;

        //method to simulate the return value
        void Continue(bool b) => ShapeTools.UsingAreaTool.Value = b;
    }
}
