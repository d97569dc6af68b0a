/*
 * Downloads model files for load payloads and then hands each payload to the project object
 * loader. QueueDownload adds a Download coroutine to a runner. Download lets only one payload at a
 * time work on a given model name, and other payloads for that name wait their turn. TryDownload
 * reuses a non-empty local file if one exists. Otherwise it fetches the file from the cloud
 * bucket, and if that fails it asks an uploader service to copy the model into the bucket and
 * retries. Payloads that fail are completed and expired instead of being loaded.
 */
using System.Collections.Generic;
using VALVIDEX.Api;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class TrimBimModelDownloader : ITrimBimModelDownloader, System.IDisposable
{
    public static readonly FormattedLogger Logger = FormattedLogger.NamedWithTwoParameters("TrimBimModelDownloader", false);

    public readonly ICloudFilesApi CloudFiles;
    public readonly IBrimetoIdentityToken BrimetoToken;
    public readonly IMainToken MainToken;
    private readonly IProjectObjectLoader ProjectObjectLoader;
    public readonly ICoroutineRunner Coroutines;

    private IEnumeratorRunner DownloadRunner { get; }

    /// <summary>
    /// Holds the names of models whose download is in progress, and Download is the only code that
    /// reads or writes it. A second payload for the same model waits until the name is removed, and
    /// by then TryDownload usually finds the file already on disk.
    /// </summary>
    private readonly HashSet<string> ProcessingModels = new();

    public TrimBimModelDownloader(ICloudFilesApi cloudFiles,
        IBrimetoIdentityToken brimetoToken,
        IMainToken mainToken,
        IProjectObjectLoader projectObjectLoader,
        ICoroutineRunner coroutines)
    {
        CloudFiles = cloudFiles;
        BrimetoToken = brimetoToken;
        MainToken = mainToken;
        ProjectObjectLoader = projectObjectLoader;
        Coroutines = coroutines;
        DownloadRunner = new IEnumeratorRunner(100, Coroutines);
    }

    public void Dispose()
    {
        DownloadRunner.Dispose();
    }

    public void QueueDownload(LoadPayload payload)
    {
        Logger.IfEnabled?.LogFormat(payload.ProjectObjectData.ModelFileName, "QueueDownload");
        DownloadRunner.Queue(Download(payload));
    }

    private System.Collections.IEnumerator Download(LoadPayload payload)
    {
        ProjectObjectData data = payload.ProjectObjectData;

        // For "Tower.trb" this gives the name "Tower" and the path DerivativesFolder +
        // "Tower/Tower.trb", so each model gets its own subfolder.
        string modelName = System.IO.Path.GetFileNameWithoutExtension(data.ModelFileName).Trim();
        string modelPath = $"{LorsaniaFolders.DerivativesFolder}{modelName}/{data.ModelFileName}";
        // The path is written back into the data because TryDownload and DownloadModel read it
        // from there, not from a parameter.
        data.ModelFilePath = modelPath;

        // Waits one frame at a time and checks for cancellation after each frame, so a cancelled
        // payload stops waiting without taking the model name.
        while (ProcessingModels.Contains(modelName))
        {
            yield return null;

            if (payload.CheckAndHandleCancellation(null))
            {
                yield break;
            }
        }

        ProcessingModels.Add(modelName);

        bool success = false;

        yield return TryDownload(payload, res => success = res);

        // The name is removed before the cancellation check, so payloads waiting for this model
        // are released even when this one is cancelled.
        ProcessingModels.Remove(modelName);

        if (payload.CheckAndHandleCancellation(null))
        {
            yield break;
        }

        if (!success)
        {
            payload.Complete();
            payload.Expire();
            yield break;
        }

        ProjectObjectLoader.QueueLoad(payload, "Brimeto File");
    }

    private System.Collections.IEnumerator TryDownload(LoadPayload payload, System.Action<bool> onDone)
    {
        const int PollInterval = 5;
        const int MaxRetries = 4;

        bool success = false;

        ProjectObjectData data = payload.ProjectObjectData;
        string modelPath = data.ModelFilePath;

        // A zero-length file counts as missing; it falls through and is deleted below before the
        // download starts again.
        if (FileUtilities.Exists(modelPath))
        {
            LorsaniaPath localPath = new(modelPath);
            if (localPath.FileInfo.Length > 0)
            {
                onDone(true);
                yield break;
            }
        }

        success = false;

        FileUtilities.TryDeleteFile(modelPath);

        ISubNotification notification = null;
        if (!BrimetoToken.IsAuthenticated())
        {
            notification = payload.Notification.AddSubNotification("Awaiting Brimeto Login", NotificationStatus.InProgress);

            // Keeps polling the download until the Brimeto token reports authenticated; the
            // results from this loop are overwritten by the next attempt.
            while (!BrimetoToken.IsAuthenticated())
            {
                yield return DownloadModel(payload, null, result =>success = result, false);
            }

            notification.Set("Brimeto Login Successful", NotificationStatus.Warning);
            notification = null;
        }

        yield return DownloadModel(payload, "Downloading file from LorsaniaCloud", result => success = result, false);

        if (success)
        {
            notification?.Set("Brimeto file downloaded from LorsaniaCloud", NotificationStatus.Success);
            onDone(true);
            yield break;
        }

        // Uses real time, so the five-second pause is not affected by Time.timeScale.
        yield return new WaitForSecondsRealtime(PollInterval);

        if (success)
        {
            onDone(true);
            yield break;
        }

        notification = payload.Notification.AddSubNotification("Copying file from Brimeto Connect to LorsaniaCloud", NotificationStatus.InProgress);

        // The service needs the Brimeto access token to read the model from Brimeto Connect and
        // copy it into the bucket.
        TrimBimUploaderRequest uploaderRequest = new()
        {
            BucketKey = "vb_brimeto",
            TrimBimUrn = data.ModelUrn,
            ModelName = data.ModelFileName,
            TrimBimToken = BrimetoToken.GetAccessToken(),
        };

        string json = JsonConvert.SerializeObject(uploaderRequest);

        using UnityWebRequest request = UnityWebRequest.Put(LorsaniaCloud.ConsumptionAPI.TrimBimUploader, json);

        request.method = "POST";
        request.SetRequestHeader("Content-Type", "application/json");
        MainToken.Authenticate(request, "Bearer {0}");
        // The request is not yielded on; the loop below polls isDone every frame so it can update
        // the elapsed-time text.
        request.SendWebRequest();

        float secondsPassed = 0;
        ISubNotification waitNotification = payload.Notification.AddSubNotification("", NotificationStatus.InProgress);
        while (!request.isDone)
        {
            waitNotification.Text = $"Uploading for {secondsPassed}s";
            yield return null;
            secondsPassed += Time.deltaTime;
        }

        // Any status other than 200 is treated as a failure, including other 2xx codes.
        if (request.responseCode != 200)
        {
            Debug.LogError("Failed to trigger trimbim LorsaniaCloud upload service:"
                + $" ({request.responseCode}) {request.downloadHandler.text}");
            notification.Status = NotificationStatus.Warning;
            waitNotification.Set("Failed to Copy Model to Model Store", NotificationStatus.Warning);
            onDone(false);
            yield break;
        }

        // Tries up to five downloads after the copy request. Between failures it waits 1, 2, 4 and
        // 8 seconds, and it gives up when retry reaches MaxRetries (4).
        for (int retry = 0;; retry++)
        {
            // Warnings are logged only on the last attempt, so the earlier expected failures while
            // the copy is still running stay quiet.
            yield return DownloadModel(payload, "Downloading file from LorsaniaCloud", result => success = result, retry == MaxRetries);

            if (success)
            {
                break;
            }

            if (retry >= MaxRetries)
            {
                payload.Notification.AddSubNotification("Failed to download file, max retries reached, giving up", NotificationStatus.Warning);
                payload.Notification.DeactivateAfterTime(false);
                onDone(false);
                yield break;
            }

            const int PollIntervalOnFailure = 1;
            // Doubles the wait on each retry: retry 0 waits 1s and retry 3 waits 8s.
            int intervalSeconds = PollIntervalOnFailure << retry;

            payload.Notification.AddSubNotification($"Failed to download file, will retry in {intervalSeconds}s", NotificationStatus.Warning);

            // Unlike the realtime wait above, this one uses scaled time.
            yield return new WaitForSeconds(intervalSeconds);
        }

        onDone(true);
    }

    private System.Collections.IEnumerator DownloadModel(LoadPayload payload,
        string notificationMessage, System.Action<bool> onComplete, bool logFailure)
    {
        // A null message means no sub-notification; the login polling loop uses this so that
        // repeated attempts do not pile up entries.
        ISubNotification notification = notificationMessage is not null
            ? payload.Notification.AddSubNotification(notificationMessage, NotificationStatus.InProgress)
            : null;

        // Any one of the three callbacks sets done, and only the success callback sets success.
        // The loop below then yields frames until a callback has run.
        bool done = false;
        bool success = false;

        CloudFiles.DownloadFile("vb_brimeto", payload.ProjectObjectData.ModelFileName,
            payload.ProjectObjectData.ModelFilePath,
            () =>
            {
                done = true;
                success = true;
                notification?.Set("Brimeto file downloaded from LorsaniaCloud", NotificationStatus.Success);
            },
            (VALVIDEX.Api.ApiError error) =>
            {
                done = true;
                notification?.Set("Brimeto file download from LorsaniaCloud failed", NotificationStatus.Failure);
                if (logFailure)
                {
                    Debug.LogWarning(error.ToStringDetailed("Brimeto file download from LorsaniaCloud failed"));
                }
            },
            (VALVIDEX.Api.ApiEmptyResponse empty) =>
            {
                done = true;
                notification?.Set("Brimeto file download from LorsaniaCloud failed", NotificationStatus.Failure);
                if (logFailure)
                {
                    Debug.LogWarning($"Brimeto file download returned empty response: {empty}");
                }
            });

        while (!done)
        {
            yield return null;
        }

        onComplete(success);
    }
}
