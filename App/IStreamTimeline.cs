/*
 * Stream timeline state added to the shared timeline: observable current date time, stream date
 * range, isolation flag, device data range, live flag and pulling-all flag. EnableLiveMode
 * switches to live mode, and GoToDateWithOffset takes an end date.
 */
using System;

public interface IStreamTimeline : ITimeline
{
	EventfulValue<DateTime> CurrentDateTime { get; } 
	EventfulValue<DateTimePeriod> StreamDateRange { get; }
	EventfulValue<bool> IsIsolatingStream { get; }
	EventfulValue<DeviceDataRange> DeviceDataRange { get; }
	EventfulValue<bool> IsLive { get; }
	EventfulValue<bool> PullingAllInstruments { get; }
	void EnableLiveMode();
	void GoToDateWithOffset(DateTime endDate);
}
