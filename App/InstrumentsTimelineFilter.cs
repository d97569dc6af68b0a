using Deets;

/// <summary>
/// Which kinds of instrument data the stream timeline shows, kept in local preferences: alerts,
/// readings with alarms, and the other readings.
/// </summary>
public class InstrumentsTimelineFilter : IInstrumentsTimelineFilter
{
	private const string PrefKeyPrefix = "InstrumentsTimelineFilter.";

	[field: DisplayName("Show Readings")]
	public EventfulValue<bool> ShowNonAlarmAlerts { get; } = LocalPrefs.Bool.Get(PrefKeyPrefix + nameof(ShowNonAlarmAlerts), true);
	[field: DisplayName("Show Alerts")]
	public EventfulValue<bool> ShowAlerts { get; } = LocalPrefs.Bool.Get(PrefKeyPrefix + nameof(ShowAlerts), true);
	[field: DisplayName("Show Alarms")]
	public EventfulValue<bool> ShowAlarms { get; } = LocalPrefs.Bool.Get(PrefKeyPrefix + nameof(ShowAlarms), true);
}
