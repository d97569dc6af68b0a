using System;
using System.Collections.Generic;

/// <summary>
/// The notifications of the running session, newest last. Jobs post through the static members;
/// the scene binds an instance that serves them as INotifications and releases them at teardown.
/// </summary>
public class Notifications : INotifications, IDisposable
{
    private static readonly List<IRootNotification> Roots = new List<IRootNotification>();

    public static event Action<IBaseNotification> OnNotificationChanged = delegate { };

    /// <summary>
    /// Every listed job; jobs deactivated with clear leave the list once inactive.
    /// </summary>
    public static IReadOnlyList<IRootNotification> All
    {
        get
        {
            Roots.RemoveAll(n => n is Notification { ClearWhenInactive: true, IsActive: false });
            return Roots;
        }
    }

    public static IRootNotification Create(string text, NotificationStatus status = NotificationStatus.Default)
    {
        var notification = new Notification(text, status);
        Roots.Add(notification);
        InvokeOnNotificationChanged(notification);
        return notification;
    }

    public static void InvokeOnNotificationChanged(IBaseNotification notification) => OnNotificationChanged?.Invoke(notification);

    IReadOnlyList<IRootNotification> INotifications.All => All;

    event Action<IBaseNotification> INotifications.OnNotificationChanged
    {
        add => OnNotificationChanged += value;
        remove => OnNotificationChanged -= value;
    }

    /// <summary>
    /// Drops the listed jobs when the scene that bound this instance closes.
    /// </summary>
    public void Dispose() => Roots.Clear();
}
