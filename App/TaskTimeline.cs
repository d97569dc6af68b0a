/// <summary>
/// Timeline that adds observable sub-task creation, trimming and display-mode values.
/// </summary>
public class TaskTimeline : Timeline, ITaskTimeline
{
    public EventfulValue<bool> IsCreatingSubTasks { get; } = new();
    public EventfulValue<bool> IsTrimming { get; } = new();
    public EventfulValue<TaskTimelineMode> Mode { get; } = new();
}
