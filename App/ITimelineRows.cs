/// <summary>
/// Generic pair of observable lists: all rows and the active bars.
/// </summary>
public interface ITimelineRows<TRow, TBar>
{
	EventfulList<TRow> AllRows { get; }
	EventfulList<TBar> ActiveBars { get; }
}
