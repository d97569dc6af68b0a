/*
 * Holds a project timeline's observable state: the current time, the project range, the hover time
 * and whether the controls are visible. The concrete class keeps CurrentDateTime inside
 * ProjectDateRange on every change and resets it to the range start whenever the range changes. It
 * shows the controls only when both the toggle and HasTimelineData are true.
 */
using System;

public interface IProjectTimeline
{
    EventfulValue<DateTime> CurrentDateTime { get; }
    EventfulValue<DateTimePeriod> ProjectDateRange { get; }
    EventfulValue<DateTime> HoverDateTime { get; }
    EventfulValue<bool> ControlsVisibility { get; }
    EventfulValue<bool> ControlsVisibilityToggle { get; }
    EventfulValue<bool> HasTimelineData { get; }

    public bool ClampCurrentDateTime(IDateTimePeriod period, int endOffsetMinutes = 0)
    {
        return ClampCurrentDateTime(period.StartDateTime, period.FinishDateTime.AddMinutes(endOffsetMinutes),
            CurrentDateTime);
    }

    public bool ClampCurrentDateTime(DateTime min, DateTime max, DateTime current)
    {
        // An inverted range collapses to min, so min 10:00, max 09:00 and current 11:00 give
        // 10:00; the result is whatever TrySetValue reports.
        if (max < min)
        {
            max = min;
        }

        if (current < min)
        {
            current = min;
        }
        else if (current > max)
        {
            current = max;
        }

        return CurrentDateTime.TrySetValue(current);
    }
}

public abstract class ProjectTimeline : IProjectTimeline
{
    EventfulValue<bool> IProjectTimeline.ControlsVisibility => ControlsVisibility;
    public EventfulValue<bool> ControlsVisibilityToggle { get; }
    public EventfulValue<DateTime> CurrentDateTime { get; } = new();
    public EventfulValue<DateTimePeriod> ProjectDateRange { get; } = new();
    public EventfulValue<DateTime> HoverDateTime { get; } = new();

    private readonly EventfulValue<bool> ControlsVisibility = new();
    public EventfulValue<bool> HasTimelineData { get; } = new();

    public ProjectTimeline(EventfulValue<bool> controlsVisibilityToggle)
    {
        ControlsVisibilityToggle = controlsVisibilityToggle;

        ControlsVisibilityToggle.OnValueChanged += UpdateControlsVisibility;
        HasTimelineData.OnValueChanged += UpdateControlsVisibility;

        // Computes visibility once now rather than waiting for either flag to change.
        UpdateControlsVisibility();

        CurrentDateTime.OnValueChanging += ClampCurrentDateTime;

        // This handler is registered before SetDefaultDateRange, so setting the default range
        // below also moves CurrentDateTime to its start.
        ProjectDateRange.OnValueChanged += () => { CurrentDateTime.Value = ProjectDateRange.Value.StartDateTime; };

        SetDefaultDateRange();
    }

    private void UpdateControlsVisibility()
    {
        ControlsVisibility.Value = (bool)ControlsVisibilityToggle && (bool)HasTimelineData;
    }

    public void SetDefaultDateRange()
    {
        ProjectDateRange.Value = GetDefaultDateRange(DateTime.Now);
    }

    public static DateTimePeriod GetDefaultDateRange(DateTime start)
    {
        start = start.TrimDateDay();
        
        // Example: a time on some day is trimmed by TrimDateDay, and the range ends exactly 100
        // days after that trimmed start.
        return new DateTimePeriod(start, start + TimeSpan.FromDays(100));
    }

    private void ClampCurrentDateTime(ref DateTime current)
    {
        current = DateTimePeriod.Clamp(ProjectDateRange.Value.StartDateTime, ProjectDateRange.Value.FinishDateTime, current);
    }
}
