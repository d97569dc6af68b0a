/*
 * Keeps the cylinder work-zone inspector panel in step with the selected cylinders and with a
 * cylinder being drawn by the active tool. The constructor registers name, radius, height and
 * colour providers and subscribes to the controller's cylinder create and edit events, which
 * Dispose removes. Typed radius and height flow onto the tool shape while drawing, or onto
 * existing cylinders through EditShape and EditCylinder. CylinderZoneInspectorData holds each
 * dimension twice: as a hidden numeric value and as a visible text input bound to it.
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
    public class CylinderZoneInspectorDataProvider : ShapeInspectorDataProvider<CylinderZoneInspectorData, CylinderZoneData>, IDisposable
    {
        public readonly IWorkZoneDataController WorkZoneDataController;

        private readonly FieldDataProvider<CylinderZoneData, float> RadiusProvider;
        private readonly FieldDataProvider<CylinderZoneData, float> HeightProvider;

        public CylinderZoneInspectorDataProvider(IToolController toolController, IShapeSelection selection, IWorkZoneDataController workDataController) : base(toolController, selection)
        {
            WorkZoneDataController = workDataController;

            // Radius and height both have setters, so typed values can be written back to existing
            // cylinders as well as to the tool shape.
            RadiusProvider = new(cylinder => cylinder.Radius,
                (cylinder, value) => cylinder.Radius = value);

            HeightProvider = new(cylinder => cylinder.Height,
                (cylinder, value) => cylinder.Height = value);

            SetFieldProviders(new IFieldDataProvider<CylinderZoneData>[] { NameProvider, RadiusProvider, HeightProvider, ColorProvider });

            WorkZoneDataController.OnCreateCylinder += OnShapeCreated;
            WorkZoneDataController.OnEditCylinder += OnShapeEdited;
        }

        /// <summary>
        /// Removes the handlers added in the constructor; without this, the controller's events
        /// keep the provider reachable.
        /// </summary>
        public void Dispose()
        {
            WorkZoneDataController.OnCreateCylinder -= OnShapeCreated;
            WorkZoneDataController.OnEditCylinder -= OnShapeEdited;
        }

        protected override void GatherData(CylinderZoneInspectorData data, List<CylinderZoneData> shapes)
        {
            RadiusProvider.BindTo(shapes, data.Radius, OnFieldChanged);
            HeightProvider.BindTo(shapes, data.Height, OnFieldChanged);

            // When Feature.Enforce returns an object, both dimension inputs become read-only; on
            // null they stay editable.
            Feature.Enforce(data)?
                .AddReadonly(nameof(CylinderZoneInspectorData.RadiusInput))
                .AddReadonly(nameof(CylinderZoneInspectorData.HeightInput));

            base.GatherData(data, shapes);
        }

        protected override void OnFieldChangedWithActiveTool(CylinderZoneData toolShape)
        {
            base.OnFieldChangedWithActiveTool(toolShape);

            // Radius and height are copied onto the tool shape here while a tool is active.
            if (InspectorData.Radius.Value.TryGetValue(out float radius))
            {
                toolShape.Radius = radius;
                // The outline depends on radius, so it is rebuilt once the base circle is drawn.
                if (toolShape.Positions != null && toolShape.Positions.Count > 2)
                    toolShape.GenerateCirclePositions();
            }
            if (InspectorData.Height.Value.TryGetValue(out float height))
                toolShape.Height = height;
        }

        protected override void OnShapeChanged()
        {
            // Both values stay numeric. The visible text inputs follow them through the bindings
            // made by BindDistanceInput.
            InspectorData.Radius.Value = RadiusProvider.GatherMixedValue(Shapes);
            InspectorData.Height.Value = HeightProvider.GatherMixedValue(Shapes);
        }

        protected override string CreateShape(CylinderZoneData shape)
        {
            return WorkZoneDataController.CreateCylinder(shape.Name, shape.Color, shape.TaskIds, shape);
        }

        protected override void EditShape(CylinderZoneData shape)
        {
            // Property edits go out only when the name or colour in the panel differs from the
            // shape.
            if (NameProvider.IsBoundValueDifferent(shape) || ColorProvider.IsBoundValueDifferent(shape))
            {
                NameProvider.TryApplyBoundValue(shape);
                ColorProvider.TryApplyBoundValue(shape);

                WorkZoneDataController.EditProperties(shape.GUID, shape.Name, shape.Color, shape.TaskIds);
            }

            // A tool edit, or a typed radius or height that differs from the shape, leads to one
            // EditCylinder call covering the whole shape.
            if (HasEditedShape || RadiusProvider.IsBoundValueDifferent(shape) || HeightProvider.IsBoundValueDifferent(shape))
            {
                if (HasEditedShape)
                {
                    // The tool shape is copied whole, and radius and height are written back so
                    // the inputs show the drawn size rather than the earlier typed values.
                    shape.CopyFrom(ShapeFieldData.Shape.Value);
                    InspectorData.Radius.Value = shape.Radius;
                    InspectorData.Height.Value = shape.Height;
                }
                else
                {
                    // Without a tool edit, the typed radius and height are applied onto the stored
                    // shape.
                    RadiusProvider.TryApplyBoundValue(shape);
                    HeightProvider.TryApplyBoundValue(shape);
                }

                WorkZoneDataController.EditCylinder(shape.GUID, shape);
            }
        }
    }

    /// <summary>
    /// Panel data for cylinders. Each dimension has a hidden MixedValue&lt;float&gt; that the
    /// providers bind to, and a visible text input that users type into.
    /// </summary>
    public class CylinderZoneInspectorData : ShapeInspectorData
    {
        public override string PanelName => "Cylinder Work Zone";

        [HideField]
        public readonly EventfulValue<MixedValue<float>> Radius = new();

        [DisplayName("Radius")]
        public readonly EventfulValue<InputFieldData> RadiusInput = CreateEventfulInputFieldData("Radius");

        [HideField]
        public readonly EventfulValue<MixedValue<float>> Height = new();

        [DisplayName("Height")]
        public readonly EventfulValue<InputFieldData> HeightInput = CreateEventfulInputFieldData("Height");

        public CylinderZoneInspectorData() : base(new ShapeFieldData<CylinderTool, CylinderZoneData>())
        {
            // Both inputs clamp values below 0.01 up to 0.01, so typing 0 for the radius stores
            // 0.01.
            BindDistanceInput(Radius, RadiusInput);
            BindDistanceInput(Height, HeightInput);
        }
    }
}
