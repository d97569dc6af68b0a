/*
 * Observable toggles for showing alarms, alerts and non-alarm alerts on a timeline.
 */
using Deets;

public interface IInstrumentsTimelineFilter : IItemData {

   EventfulValue<bool> ShowNonAlarmAlerts { get; }
   EventfulValue<bool> ShowAlerts { get; }
   EventfulValue<bool> ShowAlarms { get; }
}
