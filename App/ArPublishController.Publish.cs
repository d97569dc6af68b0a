/*
 * Runs as a coroutine: it builds a publish request from the settings, view, project guid and
 * bucket prefix, validates it, then POSTs it as JSON with auth and tenant headers and waits for
 * the response. A failed validation or a non-success result goes through EndPublish, which records
 * the error and removes the view's notification entry. On success only the sending step is
 * completed.
 */
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public partial class ArPublishController {
    /// <summary>
    /// Sends the publish request for the view to the AR publishing host. The host reports progress
    /// through the view's message and status events; a request that is invalid or refused ends
    /// the notification here.
    /// </summary>
    private IEnumerator Publish(ArPublishSettings publishSettings, ArView arView, IRootNotification notification) {
        var request = new ArViewPublishRequest {
            forceConversion = publishSettings.ForceModelConversion,
            deleteSourceView = publishSettings.DeleteSourceView,
            projectGuid = ProjectGuid.Value,
            glbBucketPrefix = LorsaniaCloud.ConvertAPI.BucketPrefix,
            arView = arView,
        };

        // All problems are joined, e.g. "projectGuid cannot be empty, arView cannot be null".
        if (!request.IsValid(out var errors)) {
            EndPublish(arView, notification, string.Join(", ", errors));
            yield break;
        }

        notification.AddSubNotification("Sending publish request", NotificationStatus.Running, true);
        var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
        // The using disposes the request on every exit, including each yield break.
        using var www = new UnityWebRequest(LorsaniaCloud.ArPublishAPI.Publish, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(body));
        MainToken.Authenticate(www);
        www.SetRequestHeader("Content-Type", "application/json");
        www.SetRequestHeader("x-add-tenant-id", TenantId.TenantId.ToString());

        yield return www.SendWebRequest();

        // The log keeps the response body, while the user sees only the status code.
        if (www.result != UnityWebRequest.Result.Success) {
            Debug.LogError($"AR publish of {arView.guid} failed: ({www.responseCode}) {www.downloadHandler.text}");
            EndPublish(arView, notification, $"Publish request failed ({www.responseCode})");
            yield break;
        }

        // The root notification is not ended here.
        notification.CompleteLastSubNotification();
    }

    private void EndPublish(ArView arView, IRootNotification notification, string error) {
        notification.AddSubNotification(error, NotificationStatus.Error, true);
        notification.DeactivateAfterTime(false);
        // The entry is keyed by the view guid.
        Notifications.Remove(arView.guid);
    }
}
