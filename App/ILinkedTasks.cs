using VALVIDEX.Controller;

/// <summary>
/// The included tasks that have model-element links.
/// </summary>
public interface ILinkedTasks : IReadOnlyEventfulList<ProgrammeTask>
{
}
