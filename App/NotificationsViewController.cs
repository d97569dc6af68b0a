using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps the notifications view listing the jobs: the active ones, or all when the view's toggle
/// asks for them.
/// </summary>
public class NotificationsViewController : IDisposable
{
    public readonly INotificationsView View;
    private bool _showAllJobs;

    public NotificationsViewController(INotificationsView view)
    {
        View = view;
        View.OnShowAllJobsToggled += OnShowAllJobsToggled;
        Notifications.OnNotificationChanged += OnNotificationChanged;
        View.SetAllJobsToggleWithoutNotify(_showAllJobs);
        Refresh();
    }

    public void Dispose()
    {
        View.OnShowAllJobsToggled -= OnShowAllJobsToggled;
        Notifications.OnNotificationChanged -= OnNotificationChanged;
    }

    private void OnShowAllJobsToggled(bool showAllJobs)
    {
        _showAllJobs = showAllJobs;
        Refresh();
    }

    private void OnNotificationChanged(IBaseNotification notification) => Refresh();

    /// <summary>
    /// A disabled view is refreshed once it is enabled again.
    /// </summary>
    private void Refresh() => DeferCallsUntilEnabledExtensions.CallWhenEnabled(View, ShowNotifications);

    private void ShowNotifications()
    {
        IReadOnlyList<IRootNotification> notifications = _showAllJobs
            ? Notifications.All
            : Notifications.All.Where(n => n.IsActive).ToList();
        View.SetContent(notifications);
    }
}
