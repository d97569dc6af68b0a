/*
 * Keeps the polygon work-zone inspector panel in step with the selected polygons and with a
 * polygon being drawn. Height is the only dimension: it is bound to the selection in GatherData
 * and copied onto the tool shape while drawing. In EditShape, height is either pulled from a tool
 * edit or applied from the typed value, and then sent through EditPolygon. The constructor
 * subscribes to the controller's polygon create and edit events, and Dispose removes them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Tekla.Common.Geometry;
using Unity.Mathematics;
using UnityEngine;
using Deets;

namespace Lorsania.Builder
{
    public class PolygonZoneInspectorDataProvider : ShapeInspectorDataProvider<PolygonZoneInspectorData, PolygonZoneData>, IDisposable
    {
        public readonly IWorkZoneDataController WorkZoneDataController;

        private readonly FieldDataProvider<PolygonZoneData, float> HeightProvider;

        public PolygonZoneInspectorDataProvider(IToolController toolController, IShapeSelection selection, IWorkZoneDataController workDataController) : base(toolController, selection)
        {
            WorkZoneDataController = workDataController;

            // Only height is exposed, and it can be both read and written.
            HeightProvider = new(box => box.Height,
                (box, value) => box.Height = value);

            SetFieldProviders(new IFieldDataProvider<PolygonZoneData>[] { NameProvider, HeightProvider, ColorProvider });

            WorkZoneDataController.OnCreatePolygon += OnShapeCreated;
            WorkZoneDataController.OnEditPolygon += OnShapeEdited;
        }

        /// <summary>
        /// Removes the constructor's event subscriptions; until it runs, the controller keeps
        /// calling this provider.
        /// </summary>
        public void Dispose()
        {
            WorkZoneDataController.OnCreatePolygon -= OnShapeCreated;
            WorkZoneDataController.OnEditPolygon -= OnShapeEdited;
        }

        protected override void GatherData(PolygonZoneInspectorData data, List<PolygonZoneData> shapes)
        {
            HeightProvider.BindTo(shapes, data.Height, OnFieldChanged);

            // When Feature.Enforce returns an object, the height input becomes read-only; on null
            // it stays editable.
            Feature.Enforce(data)?
                .AddReadonly(nameof(PolygonZoneInspectorData.HeightInput));

            base.GatherData(data, shapes);
        }

        protected override void OnFieldChangedWithActiveTool(PolygonZoneData toolShape)
        {
            base.OnFieldChangedWithActiveTool(toolShape);

            // Height is copied only when all bound shapes agree on one value.
            if (InspectorData.Height.Value.TryGetValue(out float height))
                toolShape.Height = height;
        }

        protected override void OnShapeChanged()
        {
            // Height stays numeric; the visible text input follows it through BindDistanceInput.
            InspectorData.Height.Value = HeightProvider.GatherMixedValue(Shapes);
        }

        protected override string CreateShape(PolygonZoneData shape)
        {
            return WorkZoneDataController.CreatePolygon(shape.Name, shape.Color, shape.TaskIds, shape);
        }

        protected override void EditShape(PolygonZoneData shape)
        {
            // Name and colour go out through EditProperties only when the panel differs from the
            // polygon.
            if (NameProvider.IsBoundValueDifferent(shape) || ColorProvider.IsBoundValueDifferent(shape))
            {
                NameProvider.TryApplyBoundValue(shape);
                ColorProvider.TryApplyBoundValue(shape);

                WorkZoneDataController.EditProperties(shape.GUID, shape.Name, shape.Color, shape.TaskIds);
            }

            if (HasEditedShape || HeightProvider.IsBoundValueDifferent(shape))
            {
                // A tool edit wins: the tool polygon is copied whole and its height is pushed back
                // to the panel. Otherwise, only the typed height is applied.
                if (HasEditedShape)
                {
                    shape.CopyFrom(ShapeFieldData.Shape.Value);
                    InspectorData.Height.Value = shape.Height;
                }
                else HeightProvider.TryApplyBoundValue(shape);

                WorkZoneDataController.EditPolygon(shape.GUID, shape);
            }
        }
    }

    /// <summary>
    /// Panel data for polygons: a hidden numeric height bound to a visible text input.
    /// </summary>
    public class PolygonZoneInspectorData : ShapeInspectorData
    {
        public override string PanelName => "Polygon Work Zone";

        [HideField]
        public readonly EventfulValue<MixedValue<float>> Height = new();

        [DisplayName("Height")]
        public readonly EventfulValue<InputFieldData> HeightInput = CreateEventfulInputFieldData("Height");

        public PolygonZoneInspectorData() : base(new ShapeFieldData<PolygonTool, PolygonZoneData>())
        {
            // Values below 0.01 are clamped, so typing 0 stores 0.01.
            BindDistanceInput(Height, HeightInput);
        }
    }
}
