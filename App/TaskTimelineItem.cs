/// <summary>
/// Pairs a TaskTimelineLabel with its TaskTimelineBar through the generic TimelineItem base.
/// </summary>
public class TaskTimelineItem : TimelineItem<TaskTimelineLabel, TaskTimelineBar>
{

    public TaskTimelineItem(TaskTimelineLabel label, TaskTimelineBar bar) : base(label, bar)
    {
    }
}
