/// <summary>
/// Timeline rows for streams, pairing StreamTimelineRow with StreamTimelineBar.
/// </summary>
public interface IStreamTimelineRows : ITimelineRows<StreamTimelineRow, StreamTimelineBar> { }
