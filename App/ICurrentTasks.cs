using VALVIDEX.Controller;

/// <summary>
/// The Gantt tasks whose dates contain the timeline's current date.
/// </summary>
public interface ICurrentTasks : IReadOnlyEventfulList<ProgrammeTask>
{
}
