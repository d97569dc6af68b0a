/*
 * Shows and edits distance measurements in the inspector. The provider subscribes to the
 * measurement controller's distance create and edit events, and Dispose removes them. Length is
 * shown read-only as a distance string gathered from the selection. EditShape sends name and
 * colour through EditProperties, and geometry through EditDistance only after a tool edit.
 */
using Newtonsoft.Json;
using System;
using Tekla.Common.Geometry;
using Unity.Mathematics;
using UnityEngine;
using Deets;

using LocalisationUnits;

namespace Lorsania.Builder
{
    public class DistanceMeasurementInspectorDataProvider : ShapeInspectorDataProvider<DistanceMeasurementInspectorData, DistanceMeasurementData>, IDisposable
    {
        public readonly IMeasurementDataController MeasurementDataController;

        private readonly FieldDataProvider<DistanceMeasurementData, float> LengthProvider;

        public DistanceMeasurementInspectorDataProvider(IToolController toolController, IShapeSelection selection, IMeasurementDataController measurementDataController) : base(toolController, selection)
        {
            MeasurementDataController = measurementDataController;

            // Length has only a getter; it reaches the panel as text through the ReadOnly Length
            // field and cannot be typed in.
            LengthProvider = new(measurement => measurement.Length);

            SetFieldProviders(new IFieldDataProvider<DistanceMeasurementData>[] { NameProvider, ColorProvider, LengthProvider });

            MeasurementDataController.OnCreateDistance += OnShapeCreated;
            MeasurementDataController.OnEditDistance += OnShapeEdited;
        }

        /// <summary>
        /// Unsubscribes the handlers added in the constructor so the controller stops calling into
        /// this provider.
        /// </summary>
        public void Dispose()
        {
            MeasurementDataController.OnCreateDistance -= OnShapeCreated;
            MeasurementDataController.OnEditDistance -= OnShapeEdited;
        }

        protected override void OnShapeChanged()
        {
            // Measurements with differing lengths produce whatever ToDistanceString returns for a
            // mixed value.
            InspectorData.Length.Value = Displaying.ToDistanceString(LengthProvider.GatherMixedValue(Shapes));
        }

        protected override string CreateShape(DistanceMeasurementData shape)
        {
            return MeasurementDataController.CreateDistance(shape.Name, shape.Color, shape.TaskIds, shape);
        }

        protected override void EditShape(DistanceMeasurementData shape)
        {
            if (NameProvider.IsBoundValueDifferent(shape) || ColorProvider.IsBoundValueDifferent(shape))
            {
                NameProvider.TryApplyBoundValue(shape);
                ColorProvider.TryApplyBoundValue(shape);

                MeasurementDataController.EditProperties(shape.GUID, shape.Name, shape.Color, shape.TaskIds);
            }

            // There is no typed dimension to apply here, so geometry changes come only from the
            // tool; without a tool edit, no EditDistance call is made.
            if (HasEditedShape)
            {
                shape.CopyFrom(ShapeFieldData.Shape.Value);
                MeasurementDataController.EditDistance(shape.GUID, shape);
            }
        }
    }

    /// <summary>
    /// Panel data for distance measurements; Length is a plain string marked ReadOnly, not a bound
    /// numeric input.
    /// </summary>
    public class DistanceMeasurementInspectorData : ShapeInspectorData
    {
        public override string PanelName => "Measurement";

        [DisplayName("Length")]
        [ReadOnly]
        public readonly EventfulValue<string> Length = new();

        public DistanceMeasurementInspectorData() : base(new ShapeFieldData<DistanceMeasurementTool, DistanceMeasurementData>())
        {
        }
    }
}
