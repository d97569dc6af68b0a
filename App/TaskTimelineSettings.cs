/// <summary>
/// Holds the observable flag that turns task editing on and off.
/// </summary>
public class TaskTimelineSettings : ITaskTimelineSettings
{
    public EventfulValue<bool> IsEditingTasks { get; } = new();
}
