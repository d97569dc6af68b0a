/// <summary>
/// Timeline items keyed by stream object.
/// </summary>
public interface IStreamTimelineItems : IReadOnlyEventfulDictionary<StreamObject, StreamTimelineItem>
{
}
