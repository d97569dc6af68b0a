/*
 * Drives the path inspector panel. It binds width, curved and reversed fields to the selected
 * paths or to the path being drawn, and displays the path length as read-only text. Both shape
 * edits and property edits from the path controller refresh the panel. EditShape sends name and
 * colour through EditProperties and geometry through EditShape. Any definite width chosen in the
 * panel also becomes PathData.DefaultWidth, and new PathInspectorData instances start from that
 * value.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Tekla.Common.Geometry;
using Unity.Mathematics;
using UnityEngine;
using Deets;

using LocalisationUnits;

namespace Lorsania.Builder
{
    public class PathInspectorDataProvider : ShapeInspectorDataProvider<PathInspectorData, PathData>, IDisposable
    {
        public readonly IPathDataController PathDataController;

        private readonly FieldDataProvider<PathData, float> LengthProvider;
        private readonly FieldDataProvider<PathData, float> WidthProvider;
        private readonly FieldDataProvider<PathData, bool> IsReversedProvider;
        private readonly FieldDataProvider<PathData, bool> IsCurvedProvider;

        public PathInspectorDataProvider(IToolController toolController, IShapeSelection selection, IPathDataController pathDataController) : base(toolController, selection)
        {
            PathDataController = pathDataController;

            // Length has only a getter, so it is shown but never applied to a path.
            LengthProvider = new(path => path.Length);

            WidthProvider = new(path => path.Width,
                (path, value) => path.Width = value);

            IsCurvedProvider = new(path => path.IsCurved,
                (path, value) => path.IsCurved = value);

            IsReversedProvider = new(path => path.IsReversed,
                (path, value) => path.IsReversed = value);

            SetFieldProviders(new IFieldDataProvider<PathData>[] { NameProvider, ColorProvider, LengthProvider, WidthProvider, IsCurvedProvider, IsReversedProvider });

            // Shape edits and property edits both route to OnShapeEdited, so the panel refreshes
            // after either kind of edit.
            PathDataController.OnCreate += OnShapeCreated;
            PathDataController.OnEditShape += OnShapeEdited;
            PathDataController.OnEditProperties += OnShapeEdited;
        }

        public void Dispose()
        {
            PathDataController.OnCreate -= OnShapeCreated;
            PathDataController.OnEditShape -= OnShapeEdited;
            PathDataController.OnEditProperties -= OnShapeEdited;
        }

        protected override void GatherData(PathInspectorData data, List<PathData> paths)
        {
            WidthProvider.BindTo(paths, data.Width, OnFieldChanged);
            IsCurvedProvider.BindTo(paths, data.IsCurved, OnFieldChanged);
            IsReversedProvider.BindTo(paths, data.IsReversed, OnFieldChanged);

            // Each single width set in the panel is also stored as PathData.DefaultWidth. A mixed
            // width leaves the default untouched.
            data.Width.OnValueChangedTo += mixed =>
            {
                if (mixed.TryGetValue(out float newWidth))
                    PathData.DefaultWidth.Value = newWidth;
            };

            // When Feature.Enforce returns an object, the width input and both flags become
            // read-only.
            Feature.Enforce(data)?
                .AddReadonly(nameof(PathInspectorData.WidthInput))
                .AddReadonly(nameof(PathInspectorData.IsCurved))
                .AddReadonly(nameof(PathInspectorData.IsReversed));

            base.GatherData(data, paths);
        }

        protected override void OnFieldChangedWithActiveTool(PathData toolShape)
        {
            base.OnFieldChangedWithActiveTool(toolShape);

            // Each field reaches the tool shape only when it holds a single value; mixed fields
            // leave the tool shape's current value.
            if (InspectorData.Width.Value.TryGetValue(out float width))
                toolShape.Width = width;

            if (InspectorData.IsCurved.Value.TryGetValue(out bool isCurved))
                toolShape.IsCurved = isCurved;

            if (InspectorData.IsReversed.Value.TryGetValue(out bool isReversed))
                toolShape.IsReversed = isReversed;
        }

        protected override void OnShapeChanged()
        {
            InspectorData.Length.Value = Displaying.ToDistanceString(LengthProvider.GatherMixedValue(Shapes));
        }

        protected override string CreateShape(PathData shape)
        {
            return PathDataController.Create(shape);
        }

        protected override void EditShape(PathData shape)
        {
            if (NameProvider.IsBoundValueDifferent(shape) || ColorProvider.IsBoundValueDifferent(shape))
            {
                NameProvider.TryApplyBoundValue(shape);
                ColorProvider.TryApplyBoundValue(shape);

                // SpeedLimit is passed through unchanged from the shape, since the panel has no
                // field for it.
                PathDataController.EditProperties(shape.GUID, shape.Name, shape.Color, shape.SpeedLimit, shape.TaskIds);
            }

            // A tool edit, or any typed width or flag that differs from the path, leads to one
            // EditShape call.
            if (HasEditedShape || WidthProvider.IsBoundValueDifferent(shape) || IsCurvedProvider.IsBoundValueDifferent(shape) || IsReversedProvider.IsBoundValueDifferent(shape))
            {
                // Unlike the zone providers, bound values are applied after the tool copy too, so
                // typed width and flags are layered over the drawn shape.
                if (HasEditedShape) shape.CopyFrom(ShapeFieldData.Shape.Value);

                WidthProvider.TryApplyBoundValue(shape);
                IsCurvedProvider.TryApplyBoundValue(shape);
                IsReversedProvider.TryApplyBoundValue(shape);

                PathDataController.EditShape(shape.GUID, shape);
            }
        }
    }

    public class PathInspectorData : ShapeInspectorData
    {
        public override string PanelName => "Path";

        [DisplayName("Length")]
        [ReadOnly]
        public readonly EventfulValue<string> Length = new();

        [DisplayName("Width")]
        public readonly EventfulValue<InputFieldData> WidthInput = new(new(placeholder: "Enter Width..."));

        /// <summary>
        /// Starts from the current PathData.DefaultWidth, so a width chosen earlier carries over to
        /// a new panel.
        /// </summary>
        [HideField]
        public readonly EventfulValue<MixedValue<float>> Width = new(PathData.DefaultWidth.Value);

        /// <summary>
        /// Curved starts as true and Reversed starts at its default value.
        /// </summary>
        [DisplayName("Curved")]
        public readonly EventfulValue<MixedValue<bool>> IsCurved = new(true);

        [DisplayName("Reversed")]
        public readonly EventfulValue<MixedValue<bool>> IsReversed = new();

        public PathInspectorData() : base(new ShapeFieldData<PathTool, PathData>())
        {
            // Same text binding as BindDistanceInput, but the input has its own placeholder
            // instead of the shared "Enter …" text.
            Width.Bind(WidthInput.Value.Text, value => Displaying.DisplayDistance(value), Parsing.TryParseLocalised);

            // Clamps single values below 0.01 to 0.01; for example, a typed 0.005 is stored as
            // 0.01. A mixed value passes through unchanged.
            Width.OnValueChanging += (ref MixedValue<float> value) =>
            {
                if (value.TryGetValue(out float f))
                {
                    if (f < .01f) value = .01f;
                }
            };
        }
    }

}
