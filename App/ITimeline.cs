/// <summary>
/// Shared timeline state: a non-working mode flag and a normalized vertical scroll position.
/// </summary>
public interface ITimeline
{
	EventfulValue<bool> NonWorkingMode { get; }
	EventfulValue<float> ScrollToVerticalNormalizedPosition { get; }
}
