/*
 * A shape object over measurement data with UI items, center points, extra renderers and a
 * selected state.
 */
using UnityEngine;
using VALVIDEX;

public interface IMeasurementObject : IShapeObject<MeasurementData> {
   IMeasurementUIItem[] UIItems { get; }
   Transform[] CenterPoints { get; }
   Renderer[] ExtraRenderers { get; }

   void SetSelected(bool selected);
}
