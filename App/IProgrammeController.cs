/*
 * Manages the schedule programme: creating, loading, refreshing, removing, exporting and importing
 * it. Raises events for changes to the programme, its date range, tasks, resources, calendars and
 * activities, and exposes the included tasks and resources as lists.
 */
using System;
using System.Collections.Generic;
using TELSANIA.Resources;
using VALVIDEX.Controller;

public interface IProgrammeController
{
    event Action<VALVIDEX.Controller.Programme> OnProgrammeCreated;
    /// <summary>
    /// A bool travels with the removed programme; its meaning is set by whoever raises the event.
    /// </summary>
    event Action<VALVIDEX.Controller.Programme, bool> OnProgrammeRemoved;
    event Action<DateTime, DateTime> OnProgrammeDateChanged;
    /// <summary>
    /// Task, resource and calendar changes each deliver a whole list rather than a single item.
    /// </summary>
    event Action<List<ProgrammeTask>> OnTasksChanged;
    event Action<List<ProgrammeResource>> OnResourcesChanged;
    event Action<List<ProgrammeCalendar>> OnCalendarsChanged;
    event Action<ProgrammeTask> OnActivityCreated;
    event Action<ProgrammeTask> OnActivityRemoved;
    List<ProgrammeTask> IncludedTasks { get; }
    List<ProgrammeResource> IncludedResources { get; }
    void CreateProgramme();
    void LoadProgramme();
    void RefreshProgramme();
    void RemoveProgramme();
    void ExportProgramme();
    void ImportProgramme();
}
