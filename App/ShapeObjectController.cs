/*
 * Gathers the scene objects of shapes from three controllers' dictionaries, both as one list and
 * by GUID lookup, always in the order work zones, paths, measurements.
 */
using System.Collections.Generic;
using VALVIDEX;

/// <summary>
/// Finds the scene objects of work zones, paths and measurements.
/// </summary>
public class ShapeObjectController : IShapeObjectController
{
	public readonly IWorkZoneController WorkZoneController;
	public readonly IPathController PathController;
	public readonly IMeasurementController MeasurementController;

	public ShapeObjectController(IWorkZoneController workZoneController, IPathController pathController, IMeasurementController measurementController)
	{
		WorkZoneController = workZoneController;
		PathController = pathController;
		MeasurementController = measurementController;
	}

	/// <summary>
	/// The dictionaries are read only as the caller iterates, not when the method is called.
	/// </summary>
	public IEnumerable<IShapeObject> AllShapes()
	{
		foreach (var zone in WorkZoneController.AllWorkZones.Values)
			yield return zone;
		foreach (var path in PathController.GuidToPath.Values)
			yield return path;
		foreach (var measurement in MeasurementController.GuidToMeasurement.Values)
			yield return measurement;
	}

	public bool TryGetShape(string guid, out IShapeObject shape)
	{
		shape = null;
		// A null guid returns false without any lookup.
		if (guid == null)
			return false;

		// Searched in the same order as AllShapes, so a GUID held by several dictionaries resolves
		// to the work zone first.
		if (WorkZoneController.AllWorkZones.TryGetValue(guid, out var zone))
			shape = zone;
		else if (PathController.GuidToPath.TryGetValue(guid, out var path))
			shape = path;
		else if (MeasurementController.GuidToMeasurement.TryGetValue(guid, out var measurement))
			shape = measurement;

		return shape != null;
	}
}
