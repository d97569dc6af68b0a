using System.Collections.Generic;
using VALVIDEX;
using VALVIDEX.Controller;
using UnityEngine;

/// <summary>
/// Gathers the shape data of the work zone, path and measurement controllers.
/// </summary>
public class ShapeDataController : IShapeDataController
{
	public readonly IWorkZoneDataController WorkZoneDataController;
	public readonly IPathDataController PathDataController;
	public readonly IMeasurementDataController MeasurementDataController;

	public ShapeDataController(IWorkZoneDataController workZoneDataController, IPathDataController pathDataController, IMeasurementDataController measurementDataController)
	{
		WorkZoneDataController = workZoneDataController;
		PathDataController = pathDataController;
		MeasurementDataController = measurementDataController;
	}

	/// <summary>
	/// Work zones first, then paths, then measurements unless they are excluded.
	/// </summary>
	public IEnumerable<IShapeData> AllShapes(bool excludeMeasurements = false)
	{
		foreach (var zone in WorkZoneDataController.AllWorkZones.Values)
			yield return zone;
		foreach (var path in PathDataController.AllPaths.Values)
			yield return path;
		if (excludeMeasurements)
			yield break;
		foreach (var measurement in MeasurementDataController.AllMeasurements.Values)
			yield return measurement;
	}

	public IEnumerable<IShapeData> ShapesForTask(ProgrammeTask task, bool excludeMeasurements = false)
	{
		foreach (var shape in AllShapes(excludeMeasurements))
		{
			if (shape.IsInTask(task))
				yield return shape;
		}
	}

	/// <summary>
	/// The first work zone linked to the task; with none, a box zone is made around the task's
	/// linked models. The position is the zone's world position, or zero when no zone could be made.
	/// </summary>
	public void GetOrCreateWorkZoneDetails(ProgrammeTask task, out string guid, out Vector3 position)
	{
		foreach (var zone in WorkZoneDataController.AllWorkZones.Values)
		{
			if (zone.IsInTask(task))
			{
				guid = zone.GUID;
				position = zone.VbTransform.Position.ToWorldPosition();
				return;
			}
		}

		guid = WorkZoneDataController.CreateBoxFromBounds(task, out var data);
		position = data != null ? data.Transform.Position.ToWorldPosition() : Vector3.zero;
	}
}
