/// <summary>
/// Task timeline state: sub-task creation and trimming flags, and the cake, gantt or dot mode.
/// </summary>
public interface ITaskTimeline : ITimeline
{
	EventfulValue<bool> IsCreatingSubTasks { get; }
	EventfulValue<bool> IsTrimming { get; }
	EventfulValue<TaskTimelineMode> Mode { get; }
}
