/*
 * Keeps the box work-zone inspector panel in step with the selected boxes and with a box being
 * drawn by the active tool. The constructor registers the field providers and subscribes to the
 * controller's box create and edit events. GatherData binds the height input. OnShapeChanged
 * refreshes length, width and height from the selection. EditShape sends name, colour and geometry
 * changes back through the work-zone controller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Tekla.Common.Geometry;
using Unity.Mathematics;
using UnityEngine;

using LocalisationUnits;

namespace Lorsania.Builder
{
    public class BoxZoneInspectorDataProvider : ShapeInspectorDataProvider<BoxZoneInspectorData, BoxZoneData>, IDisposable
    {
        public readonly IWorkZoneDataController WorkZoneDataController;

        private readonly FieldDataProvider<BoxZoneData, float> LengthProvider;
        private readonly FieldDataProvider<BoxZoneData, float> WidthProvider;
        private readonly FieldDataProvider<BoxZoneData, float> HeightProvider;

        public BoxZoneInspectorDataProvider(IToolController toolController, IShapeSelection selection, IWorkZoneDataController workDataController) : base(toolController, selection)
        {
            WorkZoneDataController = workDataController;

            // Length has only a getter, so it is displayed but never written back to a box.
            LengthProvider = new(box => box.Length);

            WidthProvider = new(box => box.Width,
                (box, value) => box.Width = value);

            HeightProvider = new(box => box.Height,
                (box, value) => box.Height = value);

            SetFieldProviders(new IFieldDataProvider<BoxZoneData>[] { NameProvider, LengthProvider, WidthProvider, HeightProvider, ColorProvider });

            WorkZoneDataController.OnCreateBox += OnShapeCreated;
            WorkZoneDataController.OnEditBox += OnShapeEdited;
        }

        /// <summary>
        /// Detaches the handlers added in the constructor; until this runs, the controller's events
        /// keep a reference to this provider.
        /// </summary>
        public void Dispose()
        {
            WorkZoneDataController.OnCreateBox -= OnShapeCreated;
            WorkZoneDataController.OnEditBox -= OnShapeEdited;
        }

        protected override void GatherData(BoxZoneInspectorData data, List<BoxZoneData> shapes)
        {
            HeightProvider.BindTo(shapes, data.Height, OnFieldChanged);

            // When Feature.Enforce returns an object, the height input is made read-only; a null
            // result leaves it editable.
            Feature.Enforce(data)?
                .AddReadonly(nameof(BoxZoneInspectorData.HeightInput));

            base.GatherData(data, shapes);
        }

        protected override void OnFieldChangedWithActiveTool(BoxZoneData toolShape)
        {
            base.OnFieldChangedWithActiveTool(toolShape);

            // When Height holds no single value, TryGetValue fails and the tool shape keeps its
            // own height.
            if (InspectorData.Height.Value.TryGetValue(out float height))
                toolShape.Height = height;
        }

        protected override void OnShapeChanged()
        {
            // Length and width are converted to display strings. Height stays a numeric mixed
            // value because GatherData binds it to an input.
            InspectorData.Length.Value = Displaying.ToDistanceString(LengthProvider.GatherMixedValue(Shapes));
            InspectorData.Width.Value = Displaying.ToDistanceString(WidthProvider.GatherMixedValue(Shapes));
            InspectorData.Height.Value = HeightProvider.GatherMixedValue(Shapes);
        }

        protected override string CreateShape(BoxZoneData shape)
        {
            return WorkZoneDataController.CreateBox(shape.Name, shape.Color, shape.TaskIds, shape);
        }

        protected override void EditShape(BoxZoneData shape)
        {
            // An EditProperties call is made only when the panel's name or colour differs from the
            // shape, so an unchanged panel sends no property edit.
            if (NameProvider.IsBoundValueDifferent(shape) || ColorProvider.IsBoundValueDifferent(shape))
            {
                NameProvider.TryApplyBoundValue(shape);
                ColorProvider.TryApplyBoundValue(shape);

                WorkZoneDataController.EditProperties(shape.GUID, shape.Name, shape.Color, shape.TaskIds);
            }

            if (HasEditedShape || HeightProvider.IsBoundValueDifferent(shape))
            {
                // A tool edit wins: the tool shape is copied whole and its height is written back
                // to the panel. Without a tool edit, only the typed height is applied.
                if (HasEditedShape)
                {
                    shape.CopyFrom(ShapeFieldData.Shape.Value);
                    InspectorData.Height.Value = shape.Height;
                }
                else HeightProvider.TryApplyBoundValue(shape);

                WorkZoneDataController.EditBox(shape.GUID, shape);
            }
        }
    }
}
