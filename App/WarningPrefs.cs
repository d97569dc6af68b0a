/*
 * Exposes a stored timeline-warning mute flag that defaults to false; the static preference backs
 * the interface property.
 */
using static LocalPrefs;

public class WarningPrefs : IWarningPrefs
{
    public static readonly Bool MuteTimelineWarning = Bool.Get("WarningPrefs.MuteTimelineWarning", false);
    bool IWarningPrefs.MuteTimelineWarning { get => MuteTimelineWarning; set => MuteTimelineWarning.Value = value; }
}
