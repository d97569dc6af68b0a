/*
 * Filters programme tasks for the cake and gantt views. For each view it exposes read-only
 * observable lists of all tasks and of filtered tasks. Its observable settings are task and
 * resource word searches, three-phase visibility for resource, work pack, BIM link and leaf tasks,
 * a PDS filter set list, and whether PDS filtering is possible. An event marks settings changes.
 * Filter tests one task, and Bind and UnBind take another filter.
 */
using System;
using VALVIDEX.Controller;

public interface ITaskFilter : IDisposable
{
	IReadOnlyEventfulList<ProgrammeTask> FilteredCakeTasks { get; }
	IReadOnlyEventfulList<ProgrammeTask> AllCakeTasks { get; }
	IReadOnlyEventfulList<ProgrammeTask> FilteredGanttTasks { get; }
	IReadOnlyEventfulList<ProgrammeTask> AllGanttTasks { get; }
	EventfulValue<WordFilter> TaskSearchFilter { get; }
	EventfulValue<WordFilter> ResourceSearchFilter { get; }
	EventfulValue<ThreePhaseState> ResourceTaskVisibility { get; }
	EventfulValue<ThreePhaseState> WorkPackTaskVisibility { get; }
	EventfulValue<ThreePhaseState> BimLinkTaskVisibility { get; }
	EventfulValue<ThreePhaseState> LeafTaskVisibility { get; }
	EventfulValue<PdsFilterSetList> PdsFilterSetList { get; }
	EventfulValue<bool> CanPdsFilter { get; }

	event Action OnFilterSettingsChanged;

	bool Filter(ProgrammeTask task);
	void Bind(ITaskFilter filter);
	void UnBind(ITaskFilter filter);
}
