/*
 * Turns double left-clicks on a min/max scrollbar into calendar popups that edit the visible date
 * range of a timeline view. A double-click on the bar opens two pickers in sequence, start and
 * then finish. A double-click on a handle edits only that end. Each picker is limited by the
 * project date range and by the other end of the current view. The constructor subscribes to the
 * scrollbar events and Dispose removes the same three handlers.
 */
using System;
using UnityEngine.EventSystems;

public class DateRangePickingController : IDisposable
{
    /* ========== Abstract ========== */

    public const string MinHeader = "View Start Date";
    public const string MaxHeader = "View Finish Date";

    public readonly IHorizontalMinMaxScrollbar Scrollbar;
    public readonly ITimeSpanView TimeSpanView;
    public readonly IProjectTimeline ProjectTimeline;

    /* ========== Concrete ========== */

    EventfulValue<DateTimePeriod> ProjectBounds => ProjectTimeline.ProjectDateRange;
    EventfulValue<DateTimePeriod> ViewBounds => TimeSpanView.ViewBounds;

    public DateRangePickingController(
        IHorizontalMinMaxScrollbar scrollbar,
        ITimeSpanView timeSpanView,
        IProjectTimeline projectTimeline)
    {
        Scrollbar = scrollbar;
        TimeSpanView = timeSpanView;
        ProjectTimeline = projectTimeline;

        Scrollbar.OnBarClick += OnBarClick;
        Scrollbar.OnMinHandleClick += OnMinHandleClick;
        Scrollbar.OnMaxHandleClick += OnMaxHandleClick;
    }

    public void Dispose()
    {
        Scrollbar.OnBarClick -= OnBarClick;
        Scrollbar.OnMinHandleClick -= OnMinHandleClick;
        Scrollbar.OnMaxHandleClick -= OnMaxHandleClick;
    }

    /* ========== Concrete ========== */

    private void OnBarClick(PointerEventData pointer)
    {
        if (!TryUseDoubleClick(pointer)) return;

        var view = IPopupFactory<ICalendarView>.Create.Invoke();
        // The finish picker opens only after a start date is picked, and its lower limit is that
        // picked date, so the finish cannot come before the start. ViewBounds is written once,
        // after both dates are chosen.
        view.Set(MinHeader, ViewBounds.Value.StartDateTime, minDate =>
            view.Set(MaxHeader, ViewBounds.Value.FinishDateTime, maxDate =>
                ViewBounds.Value = new DateTimePeriod(minDate, maxDate),
                minDate,
                ProjectBounds.Value.FinishDateTime),
            ProjectBounds.Value.StartDateTime,
            ProjectBounds.Value.FinishDateTime);
    }

    private void OnMinHandleClick(PointerEventData pointer)
    {
        if (!TryUseDoubleClick(pointer)) return;
        // The start date is limited to the range from the project start to the current view
        // finish, so the start cannot pass the finish. The finish picker below mirrors this
        // against the view start.
        IPopupFactory<ICalendarView>.Create.Invoke().Set(MinHeader,
            ViewBounds.Value.StartDateTime,
            date => ViewBounds.Value = new DateTimePeriod(date, ViewBounds.Value.FinishDateTime),
            ProjectBounds.Value.StartDateTime,
            ViewBounds.Value.FinishDateTime);
    }

    private void OnMaxHandleClick(PointerEventData pointer)
    {
        if (!TryUseDoubleClick(pointer)) return;
        IPopupFactory<ICalendarView>.Create.Invoke().Set(MaxHeader,
            ViewBounds.Value.FinishDateTime,
            date => ViewBounds.Value = new DateTimePeriod(ViewBounds.Value.StartDateTime, date),
            ViewBounds.Value.StartDateTime,
            ProjectBounds.Value.FinishDateTime);
    }

    private bool TryUseDoubleClick(PointerEventData pointer)
    {
        // Only an unmoved double-click with the left button passes. pointer.Use marks the event as
        // used before a popup opens.
        if (pointer.clickCount != 2 || pointer.dragging || pointer.button != PointerEventData.InputButton.Left) return false;
        pointer.Use();
        return true;
    }
}
