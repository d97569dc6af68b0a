/*
 * Extends the timeline with observable values for mode, resource isolation and animation mode.
 */
using TELSANIA.Resources;

public interface IResourceTimeline : ITimeline
{
    EventfulValue<ResourceTimelineMode> Mode { get; }
    EventfulValue<bool> IsIsolatingResource { get; }
    EventfulValue<bool> IsAnimationMode { get; }
}
