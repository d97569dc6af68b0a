/*
 * Queries shape data for all shapes or one programme task, optionally leaving out measurements. It
 * also hands back a task's work zone guid and position through out parameters, getting or creating
 * it.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;

public interface IShapeDataController
{
	IEnumerable<IShapeData> AllShapes(bool excludeMeasurements = false);
	IEnumerable<IShapeData> ShapesForTask(ProgrammeTask task, bool excludeMeasurements = false);
	void GetOrCreateWorkZoneDetails(ProgrammeTask task, out string guid, out Vector3 position);
}
