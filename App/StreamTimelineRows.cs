/// <summary>
/// Concrete collection of stream rows and bars; it adds no members.
/// </summary>
public class StreamTimelineRows : TimelineRows<StreamTimelineRow, StreamTimelineBar>, IStreamTimelineRows
{

}
