using System;
using System.Collections.Generic;
using UnityEngine;

public interface INotifications
{
    /// <summary>
    /// Top-level notifications in order.
    /// </summary>
    IReadOnlyList<IRootNotification> All { get; }

    // raised for a notification that changed in any way
    event Action<IBaseNotification> OnNotificationChanged;
    /// <summary>
    /// Releases notification resources.
    /// </summary>
    void Dispose();
}
