using System;
using System.Threading;

/// <summary>
/// Carries one load request: the object data whose file paths the downloader fills in, its
/// notification, callbacks and cancellation token.
/// </summary>
public class LoadPayload
{
    public readonly ProjectObjectData ProjectObjectData;
    public readonly IRootNotification Notification;
    public readonly LoadCompleteDelegate OnComplete;
    public readonly ApiProgressAction OnProgress;
    public readonly CancellationToken Cancellation;

    public LoadPayload(ProjectObjectData projectObjectData, IRootNotification notification, LoadCompleteDelegate onComplete = null, ApiProgressAction onProgress = null, CancellationToken cancellation = default)
    {
        ProjectObjectData = projectObjectData;
        Notification = notification;
        OnComplete = onComplete;
        OnProgress = onProgress;
        Cancellation = cancellation;
    }

    /// <summary>
    /// Lets the notification fade out; called once the request has reached its final state.
    /// </summary>
    public void Expire()
    {
        Notification.DeactivateAfterTime(false);
    }

    public void Complete(IProjectObject projectObject = null, bool success = false)
    {
        OnComplete?.Invoke(projectObject, ProjectObjectData, success);
    }

    /// <summary>
    /// True once the load is cancelled: runs cleanup, completes as failed and lets the notification
    /// fade; the caller then stops.
    /// </summary>
    public bool CheckAndHandleCancellation(Action cleanup = null)
    {
        if (!Cancellation.IsCancellationRequested) return false;
        cleanup?.Invoke();
        Complete();
        Expire();
        return true;
    }

    /// <summary>
    /// As above, handing the half-loaded object to OnComplete so it is removed.
    /// </summary>
    public bool CheckAndHandleCancellation<T>(T projectObject) where T : IProjectObject
    {
        if (!Cancellation.IsCancellationRequested) return false;
        Complete(projectObject);
        Expire();
        return true;
    }

    public void Progress(ulong received, ulong expected)
    { 
        // Both callbacks are optional and are skipped when null.
        OnProgress?.Invoke(received, expected);
    }
}
