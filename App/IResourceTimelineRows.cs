/// <summary>
/// Timeline rows for resources, pairing ResourceTimelineRow with ResourceTimelineBar.
/// </summary>
public interface IResourceTimelineRows : ITimelineRows<ResourceTimelineRow, ResourceTimelineBar> { }
