using System;
using System.Collections.Generic;

/// <summary>
/// A job's notification: a text and a status, with the job's steps as sub-notifications (which
/// are Notifications too, whose Root is the job's). Every change is reported through
/// Notifications.OnNotificationChanged.
/// </summary>
public class Notification : IRootNotification
{
    /// <summary>
    /// How long a job stays listed as active after DeactivateAfterTime.
    /// </summary>
    public static TimeSpan DeactivateDelay = TimeSpan.FromSeconds(5);

    private readonly List<ISubNotification> _subNotifications = new List<ISubNotification>();
    private string _text;
    private NotificationStatus _status;
    private bool _isActive = true;
    private DateTime? _deactivateAt;

    public IRootNotification Root { get; }
    public IReadOnlyList<ISubNotification> SubNotifications => _subNotifications;
    public bool IsExpanded { get; set; }

    /// <summary>
    /// When set, the notification leaves the lists once it is no longer active.
    /// </summary>
    public bool ClearWhenInactive { get; private set; }

    public Notification(string text, NotificationStatus status = NotificationStatus.Default, IRootNotification root = null)
    {
        _text = text;
        _status = status;
        Root = root ?? this;
    }

    public string Text
    {
        get => _text;
        set { _text = value; Changed(); }
    }

    public NotificationStatus Status
    {
        get => _status;
        set { _status = value; Changed(); }
    }

    public void Set(string text, NotificationStatus status)
    {
        _text = text;
        _status = status;
        Changed();
    }

    /// <summary>
    /// False once deactivated, or once the time given by DeactivateAfterTime has passed.
    /// </summary>
    public bool IsActive
    {
        get => _isActive && (_deactivateAt == null || DateTime.UtcNow < _deactivateAt.Value);
        set { _isActive = value; _deactivateAt = null; Changed(); }
    }

    /// <summary>
    /// Steps stay listed as long as their job, so onlyRemoveAfterParentCompletes always holds.
    /// </summary>
    public ISubNotification AddSubNotification(string text, NotificationStatus status = NotificationStatus.Default, bool onlyRemoveAfterParentCompletes = false)
    {
        var subNotification = new Notification(text, status, this);
        _subNotifications.Add(subNotification);
        Changed();
        return subNotification;
    }

    public void CompleteLastSubNotification()
    {
        if (_subNotifications.Count > 0)
            _subNotifications[_subNotifications.Count - 1].Status = NotificationStatus.Completed;
    }

    /// <summary>
    /// The job stops being active after DeactivateDelay; with clear it then leaves the lists too,
    /// else it stays listed among all jobs.
    /// </summary>
    public void DeactivateAfterTime(bool clear = true)
    {
        _deactivateAt = DateTime.UtcNow + DeactivateDelay;
        ClearWhenInactive = clear;
        Changed();
    }

    public void CancelDeactivateAfterTime()
    {
        _deactivateAt = null;
        ClearWhenInactive = false;
        Changed();
    }

    /// <summary>
    /// Clicking a job shows or hides its steps.
    /// </summary>
    public void Click() => IsExpanded = !IsExpanded;

    private void Changed() => Notifications.InvokeOnNotificationChanged(this);
}
