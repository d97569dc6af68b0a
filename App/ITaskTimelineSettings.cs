/// <summary>
/// Holds one observable flag for whether tasks are being edited.
/// </summary>
public interface ITaskTimelineSettings
{
    EventfulValue<bool> IsEditingTasks { get; }
}
