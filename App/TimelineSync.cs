/*
 * Holds the observable flag that the sync toggle binds to and TimelineSyncController watches.
 */
using Deets;

public class TimelineSync : ITimelineSync
{
    public EventfulValue<bool> IsEnabled { get; } = new EventfulValue<bool>();
}
