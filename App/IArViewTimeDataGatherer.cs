/*
 * Gathers time data for an AR view and returns the assignments it skipped through an out list.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;

public interface IArViewTimeDataGatherer
{
	void GatherData(ArView view, out List<ResourceTaskAssignment> skippedAssignments);
}
