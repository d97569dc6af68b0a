/*
 * Keeps the timeline's current time pinned to the end of the stream range while live mode is on.
 * Turning live on jumps to the range's finish and then follows later range changes. Moving the
 * current time before the finish turns live mode off. Dispose runs the off branch to drop the time
 * and range handlers, then stops listening to the live flag.
 */
using System;

public class StreamTimelineLiveMode : IDisposable
{
    public readonly IStreamTimelineFilter StreamTimelineFilter;
    public readonly IStreamTimeline StreamTimeline;

    public StreamTimelineLiveMode(IStreamTimelineFilter streamTimelineFilter, IStreamTimeline streamTimeline)
    {
        StreamTimelineFilter = streamTimelineFilter;
        StreamTimeline = streamTimeline;

        StreamTimelineFilter.LiveMode.InvokeAndRegisterOnValueChangedTo(OnLiveModeChanged);
    }

    public void Dispose()
    {
        OnLiveModeChanged(false);
        StreamTimelineFilter.LiveMode.OnValueChangedTo -= OnLiveModeChanged;
    }

    private void OnLiveModeChanged(bool isLive)
    {
        if (isLive)
        {
            // This jump happens before the time handler is added, so it cannot feed back into
            // OnCurrentDateTimeChanged.
            StreamTimeline.CurrentDateTime.Value = StreamTimeline.StreamDateRange.Value.FinishDateTime;

            StreamTimeline.CurrentDateTime.OnValueChangedTo += OnCurrentDateTimeChanged;
            StreamTimeline.StreamDateRange.OnValueChangedTo += OnStreamDateRangeChanged;
        }
        else
        {
            StreamTimeline.CurrentDateTime.OnValueChangedTo -= OnCurrentDateTimeChanged;
            StreamTimeline.StreamDateRange.OnValueChangedTo -= OnStreamDateRangeChanged;
        }
    }

    private void OnCurrentDateTimeChanged(DateTime currentDateTime)
    {
        // A time equal to the finish keeps live mode on. Any earlier time, such as scrubbing back,
        // turns it off, and the flag change reaches the off branch through the constructor's
        // registration.
        if (currentDateTime < StreamTimeline.StreamDateRange.Value.FinishDateTime)
        {
            StreamTimelineFilter.LiveMode.Value = false;
        }
    }

    private void OnStreamDateRangeChanged(DateTimePeriod streamDateRange)
    {
        if (StreamTimelineFilter.LiveMode.Value)
        {
            // The new time equals the range's finish, so OnCurrentDateTimeChanged leaves live mode
            // on.
            StreamTimeline.CurrentDateTime.Value = streamDateRange.FinishDateTime;
        }
    }
}
