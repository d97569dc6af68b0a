/*
 * View for the area measurement tool, adding nothing to the polygon tool view.
 */
using UnityEngine;

public interface IAreaMeasurementToolView : IBasePolygonToolView { }

public class AreaMeasurementToolView : BasePolygonToolView, IAreaMeasurementToolView
{
}
