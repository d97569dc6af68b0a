/// <summary>
/// Observable word search filter, plus focus, solo and live mode flags.
/// </summary>
public interface IStreamTimelineFilter
{
	EventfulValue<WordFilter> SearchFilter { get; }
	EventfulValue<bool> FocusMode { get; }
	EventfulValue<bool> SoloMode { get; }
	EventfulValue<bool> LiveMode { get; }
}
