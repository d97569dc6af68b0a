using System;

/// <summary>
/// The sensor stream timeline. CurrentDateTime is kept inside StreamDateRange; the Controller keeps
/// DeviceDataRange on StreamDateRange in the devices' time zone, and IsLive on the filter's live
/// mode.
/// </summary>
public class StreamTimeline : Timeline, IStreamTimeline
{
	/// <summary>
	/// The range first shown: this many days up to now.
	/// </summary>
	private static readonly TimeSpan DefaultSpan = TimeSpan.FromDays(7);
	/// <summary>
	/// GoToDateWithOffset ends the range this long after the date.
	/// </summary>
	private static readonly TimeSpan GoToOffset = TimeSpan.FromDays(1);

	public EventfulValue<DateTime> CurrentDateTime { get; } = new();
	public EventfulValue<DateTimePeriod> StreamDateRange { get; } = new();
	public EventfulValue<bool> IsIsolatingStream { get; } = new();
	public EventfulValue<DeviceDataRange> DeviceDataRange { get; } = new();
	public EventfulValue<bool> IsLive { get; } = new();
	public EventfulValue<bool> PullingAllInstruments { get; } = new();

	public StreamTimeline()
	{
		CurrentDateTime.OnValueChanging += ClampCurrentDateTime;
		// Setting the same value runs the clamp again against the new range.
		StreamDateRange.OnValueChanged += () => CurrentDateTime.Value = CurrentDateTime.Value;

		var now = DateTime.Now;
		StreamDateRange.Value = new DateTimePeriod(now - DefaultSpan, now);
		CurrentDateTime.Value = now;
	}

	/// <summary>
	/// Moves the range, keeping its length, to end now, and follows the latest data from there.
	/// </summary>
	public void EnableLiveMode()
	{
		var now = DateTime.Now;
		StreamDateRange.Value = new DateTimePeriod(now - StreamDateRange.Value.GetSpan(), now);
		IsLive.Value = true;
	}

	public void GoToDateWithOffset(DateTime endDate)
	{
		IsLive.Value = false;
		var finish = endDate + GoToOffset;
		StreamDateRange.Value = new DateTimePeriod(finish - StreamDateRange.Value.GetSpan(), finish);
		CurrentDateTime.Value = endDate;
	}

	private void ClampCurrentDateTime(ref DateTime current)
	{
		current = StreamDateRange.Value.Clamp(current);
	}

	public class Controller : IDisposable
	{
		public readonly StreamTimeline StreamTimeline;
		public readonly IStreamTimelineFilter StreamTimelineFilter;
		public readonly ISensGridModels Models;

		public Controller(StreamTimeline streamTimeline, IStreamTimelineFilter streamTimelineFilter, ISensGridModels models)
		{
			StreamTimeline = streamTimeline;
			StreamTimelineFilter = streamTimelineFilter;
			Models = models;

			StreamTimeline.IsLive.Bind(StreamTimelineFilter.LiveMode);
			StreamTimeline.StreamDateRange.OnValueChanged += UpdateDeviceDataRange;
			Models.ActiveProjects.OnCollectionModified += UpdateDeviceDataRange;
			UpdateDeviceDataRange();
		}

		public void Dispose()
		{
			StreamTimeline.IsLive.UnBind(StreamTimelineFilter.LiveMode);
			StreamTimeline.StreamDateRange.OnValueChanged -= UpdateDeviceDataRange;
			Models.ActiveProjects.OnCollectionModified -= UpdateDeviceDataRange;
		}

		/// <summary>
		/// The devices report in their project's time zone (the first active project's); with none
		/// active the machine's zone is used. A new range marks every instrument as being pulled
		/// again until the pull is done.
		/// </summary>
		private void UpdateDeviceDataRange()
		{
			var range = StreamTimeline.StreamDateRange.Value;
			var timeZone = Models.ActiveProjects.TryGetFirst(out var project) ? project.TimeZoneInfo : TimeZoneInfo.Local;
			var deviceDataRange = new DeviceDataRange
			{
				DeviceTimeStart = range.StartDateTime,
				DeviceTimeEnd = range.FinishDateTime,
				DeviceTimeZone = timeZone,
			};
			if (deviceDataRange.Equals(StreamTimeline.DeviceDataRange.Value))
				return;

			StreamTimeline.PullingAllInstruments.Value = true;
			StreamTimeline.DeviceDataRange.Value = deviceDataRange;
		}
	}
}
