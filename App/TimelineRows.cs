/// <summary>
/// Holds every timeline row and the bars that are currently active.
/// </summary>
public class TimelineRows<TRow, TBar> : ITimelineRows<TRow, TBar>
{
    public EventfulList<TRow> AllRows    { get; } = new EventfulList<TRow>();
    public EventfulList<TBar> ActiveBars { get; } = new EventfulList<TBar>();
}
