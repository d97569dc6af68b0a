/*
 * Holds the current programme as an observable value, plus two read-only task lists.
 */
using VALVIDEX.Controller;

public interface IProgrammeTasks
{
    EventfulValue<VALVIDEX.Controller.Programme> CurrentProgramme { get; }
    IReadOnlyEventfulList<ProgrammeTask> AllCakeTasks { get; }
    IReadOnlyEventfulList<ProgrammeTask> AllGanttTasks { get; }
}
