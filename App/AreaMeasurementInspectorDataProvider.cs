/*
 * Feeds the Measurement panel for surface-area shapes by gathering name, color and area over the
 * selected shapes, with the area shown as formatted text. Creating and editing shapes goes through
 * the measurement data controller. The constructor subscribes to that controller's create and edit
 * events, and Dispose must be called to release them.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class AreaMeasurementInspectorDataProvider : ShapeInspectorDataProvider<AreaMeasurementInspectorData, SurfaceAreaMeasurementData>, IDisposable
{
    public readonly IMeasurementDataController MeasurementDataController;

    private readonly FieldDataProvider<SurfaceAreaMeasurementData, float> AreaProvider;

    public AreaMeasurementInspectorDataProvider(IToolController toolController, IShapeSelection selection, IMeasurementDataController measurementDataController) : base(toolController, selection)
    {
        MeasurementDataController = measurementDataController;

        // Reads each shape's SurfaceArea so the value can be collected across every selected
        // shape.
        AreaProvider = new FieldDataProvider<SurfaceAreaMeasurementData, float>((measurement) => measurement.SurfaceArea);

        SetFieldProviders(
            NameProvider,
            ColorProvider,
            AreaProvider);

        MeasurementDataController.OnCreateSurfaceArea += OnShapeCreated;
        MeasurementDataController.OnEditSurfaceArea += OnShapeEdited;
    }

    public void Dispose()
    {
        MeasurementDataController.OnCreateSurfaceArea -= OnShapeCreated;
        MeasurementDataController.OnEditSurfaceArea -= OnShapeEdited;
    }

    protected override void OnShapeChanged()
    {
        InspectorData.Area.Value = LocalisationUnits.Displaying.ToAreaString(AreaProvider.GatherMixedValue(Shapes), 5);
    }

    protected override string CreateShape(SurfaceAreaMeasurementData shape)
    {
        return MeasurementDataController.CreateSurfaceArea(shape.Name, shape.Color, shape.TaskIds, shape);
    }

    protected override void EditShape(SurfaceAreaMeasurementData shape)
    {
        // A property edit is sent only when the name or color binding differs from the shape. Both
        // values are applied before the call so that it carries the new ones.
        if (NameProvider.IsBoundValueDifferent(shape) || ColorProvider.IsBoundValueDifferent(shape))
        {
            NameProvider.TryApplyBoundValue(shape);
            ColorProvider.TryApplyBoundValue(shape);

            MeasurementDataController.EditProperties(shape.GUID, shape.Name, shape.Color, shape.TaskIds);
        }

        // Geometry changes from the inspector's edited shape are copied into this shape before the
        // surface-area edit is sent.
        if (HasEditedShape)
        {
            shape.CopyFrom(ShapeFieldData.Shape.Value);

            MeasurementDataController.EditSurfaceArea(shape.GUID, shape);
        }
    }
}
