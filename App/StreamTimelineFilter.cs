/// <summary>
/// Filter settings for the rows of the stream timeline; they start empty and off.
/// </summary>
public class StreamTimelineFilter : IStreamTimelineFilter
{
	public EventfulValue<WordFilter> SearchFilter { get; } = new EventfulValue<WordFilter>();
	public EventfulValue<bool> FocusMode { get; } = new EventfulValue<bool>();
	public EventfulValue<bool> SoloMode { get; } = new EventfulValue<bool>();
	public EventfulValue<bool> LiveMode { get; } = new EventfulValue<bool>();
}
