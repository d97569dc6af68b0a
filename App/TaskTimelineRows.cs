/// <summary>
/// Interface and class fixing the generic timeline rows to task rows and bars.
/// </summary>
public interface ITaskTimelineRows : ITimelineRows<TaskTimelineRow, TaskTimelineBar> { }
public class TaskTimelineRows : TimelineRows<TaskTimelineRow, TaskTimelineBar>, ITaskTimelineRows { }
