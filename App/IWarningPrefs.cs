/// <summary>
/// One read-write flag for muting the timeline warning.
/// </summary>
public interface IWarningPrefs
{
	bool MuteTimelineWarning { get; set; }
}
