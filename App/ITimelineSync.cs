/// <summary>
/// One observable flag saying whether timeline syncing is enabled.
/// </summary>
public interface ITimelineSync
{
	EventfulValue<bool> IsEnabled { get; }
}
