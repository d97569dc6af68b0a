/// <summary>
/// Concrete row type tying stream labels and bars together; it adds no members.
/// </summary>
public class StreamTimelineRow : TimelineRow<StreamTimelineLabel, StreamTimelineBar, StreamTimelineRow>
{
        
}
