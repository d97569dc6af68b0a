/*
 * Holds a view range as an eventful value, and start and finish are read from it.
 */
using System;

public class TimeSpanView : ITimeSpanView
{
	public EventfulValue<DateTimePeriod> ViewBounds { get; } = new EventfulValue<DateTimePeriod>();
	public DateTime                      StartDateTime  => ViewBounds.Value.StartDateTime;
	public DateTime                      FinishDateTime => ViewBounds.Value.FinishDateTime;
}
