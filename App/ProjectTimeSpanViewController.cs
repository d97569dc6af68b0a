/*
 * Keeps a timeline view's visible period and a horizontal scrollbar's normalized bounds in step
 * with each other and with the project date range. A change on either side is converted and pushed
 * to the other inside IEventSender.Send, whose IsSending flag drops the change that echoes back.
 * The controller registers its view with TimeSpanViews on creation and unhooks everything on
 * Dispose.
 */
using System;

public interface IEventSender
{
    public bool IsSending { get; set; }

    /// <summary>
    /// While one action runs, any nested Send on the same sender is skipped. This breaks the loop
    /// of view bounds to scrollbar to normalized bounds and back to view bounds.
    /// </summary>
    public void Send(Action action)
    {
        if (IsSending) return;
        IsSending = true;
        action?.Invoke();
        IsSending = false;
    }
}
public static class EventSenderExt
{
    /// <summary>
    /// Default interface members cannot be reached through a class-typed reference, so this
    /// extension lets the class call this.Send.
    /// </summary>
    public static void Send(this IEventSender sender, Action action)
    {
        sender.Send(action);
    }
}

public class ProjectTimeSpanViewController : IDisposable, IEventSender
{
    private static readonly long _minTicks = TimeSpan.FromMinutes(30).Ticks;

    public readonly ITimeSpanView TimeSpanView;
    public readonly ITimeSpanViews TimeSpanViews;
    public readonly IProjectTimeline ProjectTimeline;
    public readonly IHorizontalMinMaxScrollbar Scrollbar;
    public bool IsSending { get; set; } = false;

    public ProjectTimeSpanViewController(
        ITimeSpanView timeSpanView,
        ITimeSpanViews timeSpanViews,
        IProjectTimeline projectTimeline,
        IHorizontalMinMaxScrollbar scrollbar)
    {
        TimeSpanView = timeSpanView;
        TimeSpanViews = timeSpanViews;
        ProjectTimeline = projectTimeline;
        Scrollbar = scrollbar;
        TimeSpanView.ViewBounds.OnValueChanged += OnViewBoundsChanged;
        ProjectTimeline.ProjectDateRange.OnValueChanged += ProjectDateRangeChanged;
        Scrollbar.NormalizedBounds.OnValueChanged += OnNormalizedBoundsChanged;

        TimeSpanViews.Add(TimeSpanView);

        // Applies the scrollbar's current bounds to the view once at startup.
        OnNormalizedBoundsChanged();
    }
    public void Dispose()
    {
        TimeSpanView.ViewBounds.OnValueChanged -= OnViewBoundsChanged;
        ProjectTimeline.ProjectDateRange.OnValueChanged -= ProjectDateRangeChanged;
        Scrollbar.NormalizedBounds.OnValueChanged -= OnNormalizedBoundsChanged;

        TimeSpanViews.Remove(TimeSpanView);
    }

    private void OnViewBoundsChanged()
    {
        var range = ProjectTimeline.ProjectDateRange.Value;
        var bounds = TimeSpanView.ViewBounds.Value;
        // Turns the view's start and finish into fractions of the project range through
        // InverseLerp.
        this.Send(() => Scrollbar.SetTargetBounds(new Range<double>(
            range.InverseLerp(bounds.StartDateTime), range.InverseLerp(bounds.FinishDateTime)), false));
    }

    private void OnNormalizedBoundsChanged()
    {
        var range = ProjectTimeline.ProjectDateRange.Value;
        var bounds = Scrollbar.NormalizedBounds.Value;
        // Lerp maps the scrollbar fractions back to dates within the project range.
        this.Send(() => TimeSpanView.ViewBounds.Value = new DateTimePeriod(range.Lerp(bounds.min), range.Lerp(bounds.max)));
    }

    private void ProjectDateRangeChanged()
    {
        var range = ProjectTimeline.ProjectDateRange.Value;
        var totalTicks = range.FinishDateTime.Ticks - range.StartDateTime.Ticks;
        // Fraction of the range that 30 minutes takes, e.g. a 10-day range gives 30 / 14400 ≈
        // 0.0021. A zero-length range uses the whole scrollbar as the minimum separation.
        Scrollbar.MinHandleSeparation = totalTicks > 0 ? (double)_minTicks / totalTicks : 1.0;
        // Re-applies the unchanged normalized bounds to the new range, so the view period moves
        // with the project range.
        OnNormalizedBoundsChanged();
    }
}
