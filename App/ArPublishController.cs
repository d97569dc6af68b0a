/*
 * Starts publishes of AR views, at most one at a time per view guid, and mirrors the data
 * controller's updates into a notification for each publish. StartPublish creates a root
 * notification, keys it by the view's guid and runs the Publish coroutine on the coroutine runner.
 * While that entry exists, messages for the view become sub-notifications. A success or failure
 * status closes out the notification and removes the entry. Dispose detaches both data-controller
 * handlers.
 */
using System;
using System.Collections.Generic;
using Lorsania;
using Lorsania.Unity;
using UnityEngine;
using UnityEngine.Networking;

public partial class ArPublishController : IDisposable, IArPublishController {
    public readonly ITenantIdProvider TenantId;
    public readonly IMainToken MainToken;
    public readonly IProjectGuidProvider ProjectGuid;
    public readonly IProjectArViewDataController DataController;
    public readonly ICoroutineRunner CoroutineRunner;

    /// <summary>
    /// Keyed by view guid. An entry means a publish for that view is in progress, and it is removed
    /// only on a success or failure status.
    /// </summary>
    private readonly Dictionary<string, IRootNotification> Notifications = new();

    public ArPublishController(
        ICurrentTenantIdProvider tenantId,
        IMainToken mainToken,
        IProjectGuidProvider projectGuid,
        IProjectArViewDataController dataController,
        ICoroutineRunner coroutineRunner
    ) {
        TenantId = tenantId;
        MainToken = mainToken;
        ProjectGuid = projectGuid;
        DataController = dataController;
        CoroutineRunner = coroutineRunner;

        DataController.OnMessageSet += OnMessageSet;
        DataController.OnStatusSet += OnStatusSet;
    }

    public void Dispose() {
        DataController.OnMessageSet -= OnMessageSet;
        DataController.OnStatusSet -= OnStatusSet;
    }

    public void OnMessageSet(ArView data) {
        // Messages for views with no publish in progress are ignored.
        if (!Notifications.ContainsKey(data.guid)) {
            return;
        }

        NotificationStatus status = data.statusMessage.status;
        Notifications[data.guid].AddSubNotification(data.statusMessage.message, status, true);
    }

    public void OnStatusSet(ArView data) {
        if (!Notifications.TryGetValue(data.guid, out IRootNotification notification)) {
            return;
        }

        ArViewStatus status = data.status;

        // Any other status leaves the notification open and the view still tracked.
        switch (status) {
            case ArViewStatus.PublishSuccess:
            case ArViewStatus.PublishFailure:
                // Success and failure both end tracking, so the same view can be published again.
                notification.DeactivateAfterTime(false);
                notification.AddSubNotification(status == ArViewStatus.PublishSuccess ? "ArPublish Succeeded" : "ArPublish Failed", status == ArViewStatus.PublishSuccess ? NotificationStatus.Success : NotificationStatus.Error, true);
                Notifications.Remove(data.guid);
                break;
        }
    }

    public void StartPublish(ArPublishSettings publishSettings, ArView arView) {
        // A second publish request for a view that is already publishing is ignored rather than
        // started twice.
        if (Notifications.ContainsKey(arView.guid)) {
            return;
        }
        
        // The prefix reaches the global Notifications type, which this class's field of the same
        // name would otherwise hide.
        IRootNotification notification = global::Notifications.Create($"Publish {arView.name}");
        // The entry is registered before the coroutine starts, so a status or message raised from
        // its first steps already finds it.
        Notifications.Add(arView.guid, notification);

        CoroutineRunner.StartCoroutine(Publish(publishSettings, arView, notification));
    }
}

public class ArPublishSettings {
    public readonly bool ForceModelConversion;
    public readonly bool DeleteSourceView;

    public ArPublishSettings(bool forceModelConversion, bool deleteSourceView) {
        ForceModelConversion = forceModelConversion;
        DeleteSourceView = deleteSourceView;
    }
}
