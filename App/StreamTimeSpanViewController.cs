/*
 * Keeps a min/max scrollbar and the visible time window in step over the full stream date range,
 * converting between normalized handle positions and dates in both directions. When the stream
 * range changes, it recomputes the minimum handle gap and re-derives the window from the unchanged
 * handle positions.
 */
using System;

public class StreamTimeSpanViewController : IDisposable, IEventSender
{
    public readonly ITimeSpanView TimeSpanView;
    public readonly IStreamTimeline StreamTimeline;
    public readonly IHorizontalMinMaxScrollbar Scrollbar;
    /// <summary>
    /// Thirty minutes in ticks, the smallest window the handles may span.
    /// </summary>
    private static readonly long MinTicks = TimeSpan.FromMinutes(30).Ticks;


    /// <summary>
    /// Flag required by IEventSender; nothing in this class reads it directly.
    /// </summary>
    public bool IsSending { get; set; }

    public StreamTimeSpanViewController(ITimeSpanView timeSpanView, IStreamTimeline projectTimeline, IHorizontalMinMaxScrollbar scrollbar)
    {
        TimeSpanView = timeSpanView;
        StreamTimeline = projectTimeline;
        Scrollbar = scrollbar;

        TimeSpanView.ViewBounds.OnValueChanged += OnViewBoundsChanged;
        StreamTimeline.StreamDateRange.OnValueChanged += StreamDateRangeChanged;
        Scrollbar.NormalizedBounds.OnValueChanged += OnNormalizedBoundsChanged;

        // Sets the initial view bounds from the scrollbar's current handles.
        OnNormalizedBoundsChanged();
    }

    public void Dispose()
    {
        TimeSpanView.ViewBounds.OnValueChanged -= OnViewBoundsChanged;
        StreamTimeline.StreamDateRange.OnValueChanged -= StreamDateRangeChanged;
        Scrollbar.NormalizedBounds.OnValueChanged -= OnNormalizedBoundsChanged;
    }

    private void OnViewBoundsChanged()
    {
        DateTimePeriod range = StreamTimeline.StreamDateRange.Value;
        DateTimePeriod bounds = TimeSpanView.ViewBounds.Value;

        this.Send(() => {
            // Each edge of the window becomes its fraction of the stream range, and the scrollbar
            // is moved to those fractions.
            Scrollbar.SetTargetBounds(new Range<double>
                                      (
                                          range.InverseLerp(bounds.StartDateTime),
                                          range.InverseLerp(bounds.FinishDateTime)
                                      ), false);
        });
    }

    private void OnNormalizedBoundsChanged()
    {
        DateTimePeriod range = StreamTimeline.StreamDateRange.Value;
        Range<double> bounds = Scrollbar.NormalizedBounds.Value;

        this.Send(() => {
            DateTimePeriod newBounds = new DateTimePeriod(range.Lerp(bounds.min), range.Lerp(bounds.max));

            TimeSpanView.ViewBounds.Value = newBounds;
        });
    }

    private void StreamDateRangeChanged()
    {
        DateTimePeriod viewableDateBounds = StreamTimeline.StreamDateRange.Value;
        long totalTime = viewableDateBounds.FinishDateTime.Ticks - viewableDateBounds.StartDateTime.Ticks;

        // Expresses the 30-minute floor as a fraction of the range, so a 10-hour range gives 0.05.
        Scrollbar.MinHandleSeparation = (double)MinTicks / totalTime;

        // The handles keep their normalized positions, so the visible dates are recomputed against
        // the new range.
        OnNormalizedBoundsChanged();
    }
}
