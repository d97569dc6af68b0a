/// <summary>
/// Row type fixing the generic TimelineRow to task labels and bars.
/// </summary>
public class TaskTimelineRow : TimelineRow<TaskTimelineLabel, TaskTimelineBar, TaskTimelineRow>
{
}
