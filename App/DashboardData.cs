/*
 * Holds the shared dashboard state: the item catalogue in AllItems, the chosen ActiveItems, and
 * flags for whether the overlay can be shown, is shown and can be dragged. ParentViewToOverlay and
 * ResetViewTransform only raise events for a listening view. CanShowOverlay follows whether any
 * item is active, and that link is set up after a delay.
 */
using System;

public class DashboardData : IDashboardData
{
    /// <summary>
    /// The events start with empty handlers, so raising them needs no null check.
    /// </summary>
    public event Action<float, float> OnParentViewToOverlay = (a, b) => { };
    public event Action OnResetViewTransform = () => { };

    public EventfulList<DashboardItem> AllItems { get; }

    public EventfulValue<bool> CanShowOverlay { get; } = new EventfulValue<bool>();
    /// <summary>
    /// This is the value object returned for the local preference key, not a fresh value.
    /// </summary>
    public EventfulValue<bool> ShowOverlay { get; } = LocalPrefs.Bool.Get("Dashboard.ShowOverlay");
    public EventfulValue<bool> CanDragOverlay { get; } = new EventfulValue<bool>(true);
    public EventfulList<DashboardItem> ActiveItems { get; } = new EventfulList<DashboardItem>();

    public DashboardItem ShortDate { get; } = new DashboardItem("Date Short", "Date");
    public DashboardItem LongDate { get; } = new DashboardItem("Date Long", "Date");
    public DashboardItem Time { get; } = new DashboardItem("Time");
    public DashboardItem TaskName { get; } = new DashboardItem("Task Name");
    public DashboardItem TaskCost { get; } = new DashboardItem("Task Budgeted Cost");
    public DashboardItem TaskLabourHours { get; } = new DashboardItem("Task Budgeted Labour Hours");
    public DashboardItem TaskVirtualCost { get; } = new DashboardItem("Task Virtual Cost");
    public DashboardItem TaskVirtualLabour { get; } = new DashboardItem("Task Virtual Labour Hours");
    public DashboardItem FilterCost { get; } = new DashboardItem("Filtered Cost");
    public DashboardItem FilterLabour { get; } = new DashboardItem("Filtered Labour Hours");
    public DashboardItem FilterVirtualCost { get; } = new DashboardItem("Filtered Virtual Cost");
    public DashboardItem FilterVirtualLabour { get; } = new DashboardItem("Filtered Virtual Labour Hours");

    public DashboardData()
    {
        // Only the three date and time items are placed in AllItems here. The task and filter
        // items are created, but they are not added to the list in this constructor.
        AllItems = new EventfulList<DashboardItem>()
        {
            ShortDate,
            LongDate,
            Time,
        };

        DelayCall.AddUnique(() =>
        {
            // The handler recomputes the flag on each change. The next line sets it once for items
            // that are already active when the delayed call runs.
            ActiveItems.OnCollectionModified += () => CanShowOverlay.Value = ActiveItems.Count > 0;
            CanShowOverlay.Value = ActiveItems.Count > 0;
        });
    }

    public void ParentViewToOverlay(float width, float height)
    {
        OnParentViewToOverlay(width, height);
    }

    public void ResetViewTransform()
    {
        OnResetViewTransform();
    }
}
