/// <summary>
/// Base timeline state: a non-working mode flag and a vertical scroll position.
/// </summary>
public abstract class Timeline : ITimeline
{
    public EventfulValue<bool>  NonWorkingMode                 { get; } = new EventfulValue<bool>();
    public EventfulValue<float> ScrollToVerticalNormalizedPosition { get; } = new EventfulValue<float>();
}
