/*
 * Builds shape data of the requested automation shape, optionally filled from saved
 * AutomationObjectData. Line gives a zero-width path, Box reads its Width, Length and Depth
 * parameters, and Polygon uses Depth as its height. When object data is given, its transform and
 * positions are copied in and then sanitized. With null data, a default shape of the requested
 * kind is returned.
 */
using System;

using UnityEngine;

namespace Automation
{
    public static class AutomationObjectDataExtensions
    {
        #region Public Methods

        public static IShapeData CreateShapeData(this AutomationObjectData objectData, AutomationShape shape)
        {
            IShapeData shapeData;

            // A stored shape that cannot be parsed or that differs from the requested one only
            // logs a warning; the requested shape still decides the type built.
            if (objectData != null &&
                (!Enum.TryParse(objectData.Shape, out AutomationShape parsedShape) || parsedShape != shape))
            {
                Log.Warning($"Shape Type Mismatch: expected {shape} but parsed {parsedShape}");
            }

            switch (shape)
            {
                case AutomationShape.Line:
                    shapeData = new PathData() { Width = 0 };
                    break;
                case AutomationShape.Box:
                    shapeData = objectData != null ?
                        new BoxZoneData()
                        {
                            Width = objectData.ParseFloatParameter("Width"),
                            Length = objectData.ParseFloatParameter("Length"),
                            Height = objectData.ParseFloatParameter("Depth")
                        }
                        : new BoxZoneData();
                    break;
                case AutomationShape.Polygon:
                    shapeData = objectData != null ?
                        new PolygonZoneData { Height = objectData.ParseFloatParameter("Depth") }
                        : new PolygonZoneData();
                    break;
                default:
                    // Any shape other than Line, Box or Polygon throws.
                    throw shape.GetUnhandledException();
            }

            if (objectData != null)
            {
                shapeData.VbTransform = objectData.Transform;
                // Positions are converted to Vector3 before SanitizePositions runs on them, so the
                // sanitizing always sees the converted list.
                shapeData.Positions = objectData.Positions.ConvertAll(x => x.ToVector3());
                shapeData.SanitizePositions();
            }

            return shapeData;
        }

        #endregion
    }
}
