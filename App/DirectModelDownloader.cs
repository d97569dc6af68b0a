/*
 * Downloads a model file, plus its mapping and properties files where the data says the model has
 * them, from cloud storage into a local folder for that model. It then hands the payload to a
 * loader or completes it. QueueDownload puts a Download coroutine on DownloadRunner. Download and
 * ForceDownload work out the local paths, store them on the ProjectObjectData, and wait while
 * another job holds the same model path in DownloadingModels. Download skips the fetch when valid
 * files are already on disk. DownloadModel starts one DownloadFile per file and polls until all
 * finish, deleting all three paths on error, empty response or cancellation.
 */
using VALVIDEX.Api;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;
using Fcl = FormattedLogger;
using UnityDebug = UnityEngine.Debug;

public class DirectModelDownloader : IDirectModelDownloader, IDisposable
{
    /// <summary>
    /// Logging calls use IfEnabled?., so when that is null the message arguments, including
    /// interpolated strings, are never evaluated.
    /// </summary>
    public static readonly Fcl Logger = Fcl.NamedWithTwoParameters("DirectModelDownloader", false);

    /// <summary>
    /// Given to DownloadRunner's constructor together with the coroutine runner.
    /// </summary>
    private const int MaxSimultaneousDownloads = 10;

    /// <summary>
    /// May be null because it is injected optionally; OnDownloadSuccess then completes the payload
    /// itself instead of queuing a load.
    /// </summary>
    public readonly IProjectObjectLoader ProjectObjectLoader;
    public readonly ICloudFilesApi CloudFiles;
    public readonly ICoroutineRunner Coroutines;

    private IEnumeratorRunner DownloadRunner { get; }
    /// <summary>
    /// Model file paths with a download in progress. Download and ForceDownload wait while their
    /// path is here, then add it before DownloadModel, which removes it when done, so jobs for the
    /// same model take turns writing its files.
    /// </summary>
    private readonly HashSet<string> DownloadingModels = new HashSet<string>();

    public DirectModelDownloader(
        [InjectOptional] IProjectObjectLoader projectObjectLoader,
        ICloudFilesApi cloudFiles,
        ICoroutineRunner coroutines)
    {
        ProjectObjectLoader = projectObjectLoader;
        CloudFiles = cloudFiles;
        Coroutines = coroutines;

        DownloadRunner = new IEnumeratorRunner(MaxSimultaneousDownloads, Coroutines);
    }

    public void Dispose()
    {
        DownloadRunner.Dispose();
    }

    /************************************************
     * Download Model Interface
     ************************************************/

    public void QueueDownload(LoadPayload payload)
    {
        Logger.IfEnabled?.LogFormat(payload.ProjectObjectData.ModelFileName, "QueueDownload");
        // Calling Download only creates the iterator; its body, including path setup, first runs
        // when DownloadRunner steps it.
        DownloadRunner.Queue(Download(payload));
    }

    private IEnumerator Download(LoadPayload payload)
    {
        var data = payload.ProjectObjectData;
        Logger.IfEnabled?.LogFormat(data.ModelFileName, "Initializing");

        // The paths are written onto the data so DownloadModel and the loader that runs afterwards
        // read the same locations.
        GetModelPaths(data, out string modelPath, out string mappingPath, out string propertiesPath);
        data.ModelFilePath = modelPath;
        data.MappingFilePath = mappingPath;
        data.PropertiesFilePath = propertiesPath;

        Logger.IfEnabled?.LogFormat(data.ModelFileName, $"Model Path: {modelPath}");
        Logger.IfEnabled?.LogFormat(data.ModelFileName, $"Mapping Path: {mappingPath}");
        Logger.IfEnabled?.LogFormat(data.ModelFileName, $"Properties Path: {propertiesPath}");

        // IsEnabled is tested first so the set lookup is skipped when logging is off.
        if (Logger.IsEnabled && DownloadingModels.Contains(modelPath))
            Logger.LogFormat(data.ModelFileName, "Waiting for Previous Download");

        // Re-checked each frame; once the earlier job for this path finishes, the cache check
        // below can find the files it wrote.
        while (DownloadingModels.Contains(modelPath))
        {
            yield return null;

            // Cancelled while waiting: this job has touched no files, so no cleanup is passed; the
            // payload completes as failed and its notification expires.
            if (payload.CheckAndHandleCancellation(null))
                yield break;
        }

        // if the file exists
        if (FileIsValid(modelPath) &&
            (!data.ShouldHaveMapping || FileIsValid(mappingPath)) &&
            (!data.ShouldHaveProperties || FileIsValid(propertiesPath)))
        {
            Logger.IfEnabled?.LogFormat(data.ModelFileName, "File(s) Previously Downloaded");
            OnDownloadSuccess(payload);
            yield break;
        }

        Logger.IfEnabled?.LogFormat(data.ModelFileName, "Starting Download");
        // No yield comes between the cache check and this Add, so another job cannot claim the
        // same path in between.
        DownloadingModels.Add(modelPath);
        yield return DownloadModel(DownloadingModels, payload, OnDownloadSuccess, OnDownloadFailure);
    }

    /// <summary>
    /// Fetches the files even when they are cached, waiting on DownloadingModels like Download but
    /// without a cancellation check while waiting. Its success and download-error callbacks only
    /// expire the notification and never call Complete, so the caller learns it finished by
    /// yielding on the returned enumerator.
    /// </summary>
    public IEnumerator ForceDownload(LoadPayload payload)
    {
        var data = payload.ProjectObjectData;

        GetModelPaths(data, out string modelPath, out string mappingPath, out string propertiesPath);
        data.ModelFilePath = modelPath;
        data.MappingFilePath = mappingPath;
        data.PropertiesFilePath = propertiesPath;

        while (DownloadingModels.Contains(modelPath))
        {
            yield return null;
        }

        DownloadingModels.Add(modelPath);
        yield return DownloadModel(DownloadingModels, payload, OnForceDownloadSuccess, OnForceDownloadFailure);
    }

    /// <summary>
    /// Successful files go to the loader when one was injected; without one the payload reports
    /// success with no object and its notification fades.
    /// </summary>
    private void OnDownloadSuccess(LoadPayload payload)
    {
        if (ProjectObjectLoader != null)
        {
            ProjectObjectLoader.QueueLoad(payload, "Model File");
        }
        else
        {
            payload.Complete(null, true);
            payload.Expire();
        }
    }

    /// <summary>
    /// Reports failure through OnComplete with no object, then lets the notification fade.
    /// </summary>
    private void OnDownloadFailure(LoadPayload payload)
    {
        payload.Complete(null, false);
        payload.Expire();
    }

    private void OnForceDownloadSuccess(LoadPayload payload)
    {
        payload.Expire();
    }

    private void OnForceDownloadFailure(LoadPayload payload)
    {
        payload.Expire();
    }

    /// <summary>
    /// Zero-length files count as missing, so a truncated write is fetched again.
    /// </summary>
    private bool FileIsValid(string filePath)
    {
        return FileUtilities.Exists(filePath) && FileUtilities.FileInfo(filePath).Length > 0;
    }

    /************************************************
     * Local Directory Helpers
     ************************************************/

    public static string GetModelFolder(string modelFileName)
    {
        // For example, "House.rvt" gives DerivativesFolder followed by "House/"; surrounding
        // whitespace in the name is trimmed.
        var modelNoExtension = Path.GetFileNameWithoutExtension(modelFileName).Trim();
        return $"{LorsaniaFolders.DerivativesFolder}{modelNoExtension}/"; // Folder for this Model.
    }

    public static void GetModelPaths(ProjectObjectData projectObjectData, out string modelPath, out string mappingPath, out string propertiesPath)
    {
        GetModelPaths((string)projectObjectData.ModelFileName, projectObjectData.ModelObjectName, out modelPath, out mappingPath, out propertiesPath);
    }

    /// <summary>
    /// The extension is everything from the first '.' of the object name, so "walls.v2.svf" gives
    /// ".v2.svf". The object name is then replaced by its Hash128 string, which has no '.', so each
    /// ChangeExtension call adds an extension to the same hash-named base inside the model folder.
    /// </summary>
    public static void GetModelPaths(string modelFileName, string modelObjectName, out string modelPath, out string mappingPath, out string propertiesPath)
    {
        var extensionSeparator = modelObjectName.IndexOf('.');
        string extension = modelObjectName.Substring(extensionSeparator, modelObjectName.Length - extensionSeparator);
        string modelFolder = GetModelFolder(modelFileName);
        modelObjectName = Hash128.Compute(modelObjectName).ToString();
        modelPath = Path.Combine(modelFolder, modelObjectName);
        propertiesPath = Path.ChangeExtension(modelPath, LorsaniaPath.LorsaniaExtension("props.json.gzip"));
        mappingPath = Path.ChangeExtension(modelPath, LorsaniaPath.LorsaniaExtension(".mapping.json"));
        modelPath = Path.ChangeExtension(modelPath, LorsaniaPath.LorsaniaExtension(extension));
    }

    /************************************************
     * Local Directory Downloaders
     ************************************************/

    private IEnumerator DownloadModel(HashSet<string> downloadingModelsSet, LoadPayload payload, Action<LoadPayload> onSuccess, Action<LoadPayload> onFailure)
    {
        // Per-file state indexed 0 for model, 1 for mapping and 2 for properties; entries for
        // files not requested stay false and 0.
        var downloadingFlags = new bool[3];
        var downloadReceived = new ulong[3];
        var downloadExpected = new ulong[3];
        ApiError apiError = null;
        ApiEmptyResponse apiEmptyResponse = null;

        // Recomputes overall progress from all three slots each time any single file reports.
        Action onProgress = () =>
        {
            ulong received = 0;
            ulong expected = 0;
            ulong largestExpected = 0;
            for (int i = 0; i < 3; i++)
            {
                if (downloadExpected[i] > largestExpected)
                    largestExpected = downloadExpected[i];
            }
            for (int i = 0; i < 3; i++)
            {
                received += downloadReceived[i];
                var fileExpected = downloadExpected[i];
                // A file with no known size counts as large as the biggest known one: expected
                // 100, 0, 0 with received 50, 0, 0 reports 50 of 300.
                expected += fileExpected == 0 ? largestExpected : fileExpected;
            }
            payload.Progress(received, expected);
        };

        // DownloadFile sets its flag before returning, so the wait loop below treats the file as
        // in progress even before any callback runs.
        this.DownloadFile(
            payload: payload,
            index: 0,
            filePath: payload.ProjectObjectData.ModelFilePath,
            bucketKey: payload.ProjectObjectData.ModelBucketKey,
            objectKey: payload.ProjectObjectData.ModelObjectName,
            typeDescription: "Model File",
            downloadExpected: downloadExpected,
            downloadReceived: downloadReceived,
            downloadingFlags: downloadingFlags,
            onError: (error) => apiError = error,
            onEmpty: (empty) => apiEmptyResponse = empty,
            onProgress: onProgress);

        // The mapping and properties files are fetched only where the model has them, as the cache check above expects.
        if (payload.ProjectObjectData.ShouldHaveMapping)
        this.DownloadFile(
            payload: payload,
            index: 1,
            filePath: payload.ProjectObjectData.MappingFilePath,
            bucketKey: payload.ProjectObjectData.ModelBucketKey,
            objectKey: payload.ProjectObjectData.MappingObjectName,
            typeDescription: "Mapping File",
            downloadExpected: downloadExpected,
            downloadReceived: downloadReceived,
            downloadingFlags: downloadingFlags,
            onError: (error) => apiError = error,
            onEmpty: (empty) => apiEmptyResponse = empty,
            onProgress: onProgress);

        if (payload.ProjectObjectData.ShouldHaveProperties)
        this.DownloadFile(
            payload: payload,
            index: 2,
            filePath: payload.ProjectObjectData.PropertiesFilePath,
            bucketKey: payload.ProjectObjectData.PropertiesBucketKey,
            objectKey: payload.ProjectObjectData.PropertiesObjectName,
            typeDescription: "Properties File",
            downloadExpected: downloadExpected,
            downloadReceived: downloadReceived,
            downloadingFlags: downloadingFlags,
            onError: (error) => apiError = error,
            onEmpty: (empty) => apiEmptyResponse = empty,
            onProgress: onProgress);

        var failed = false;
        // An error or empty response is recorded, and the wait continues until every file has
        // finished writing.
        while (downloadingFlags[0] || downloadingFlags[1] || downloadingFlags[2])
        {
            yield return null;

            // On cancellation all three paths are deleted and the payload completes as failed; the
            // loop is left at once, even with files still flagged as downloading.
            if (payload.CheckAndHandleCancellation(() =>
                {
                    ClearFile(payload.ProjectObjectData.ModelFilePath);
                    ClearFile(payload.ProjectObjectData.MappingFilePath);
                    ClearFile(payload.ProjectObjectData.PropertiesFilePath);
                }))
            {
                failed = true;
                break;
            }

            // Wait until all entries complete, noting whether one downloader failed.
            if (apiError != null || apiEmptyResponse != null)
            {
                failed = true;
            }
        }

        // Deleting every file after an error or empty response keeps a partly written set from
        // passing FileIsValid in a later Download.
        if (apiError != null || apiEmptyResponse != null)
        {
            failed = true;
            ClearFile(payload.ProjectObjectData.ModelFilePath);
            ClearFile(payload.ProjectObjectData.MappingFilePath);
            ClearFile(payload.ProjectObjectData.PropertiesFilePath);
        }

        // Releases the path so a job waiting in Download or ForceDownload can go on and re-check
        // the cache.
        DownloadingModels.Remove(payload.ProjectObjectData.ModelFilePath);

        if (failed)
        {
            Logger.IfEnabled?.LogFormat(payload.ProjectObjectData.ModelFileName, "Failed to Download");
            onFailure?.Invoke(payload);
            yield break;
        }

        Logger.IfEnabled?.LogFormat(payload.ProjectObjectData.ModelFileName, "Successfully Downloaded");
        onSuccess?.Invoke(payload);
    }

    /// <summary>
    /// Starts one cloud download into filePath. Its flag slot is cleared by whichever completion
    /// callback fires, and errors and empty responses are passed up through onError and onEmpty,
    /// which DownloadModel's loop watches.
    /// </summary>
    void DownloadFile(
        LoadPayload payload,
        int index,
        string filePath,
        string bucketKey,
        string objectKey,
        string typeDescription,
        bool[] downloadingFlags,
        ulong[] downloadReceived,
        ulong[] downloadExpected,
        ApiErrorAction onError,
        ApiEmptyResponseAction onEmpty,
        Action onProgress)
    {
        downloadingFlags[index] = true;

        var modelFileName = payload.ProjectObjectData.ModelFileName;
        Logger.IfEnabled?.LogFormat(modelFileName, $"Downloading {typeDescription}");
        // Each file gets its own sub-notification, which the callbacks set to complete or error.
        var notification = payload.Notification.AddSubNotification($"Downloading {typeDescription}", NotificationStatus.Processing, false);

        CloudFiles.DownloadFile(bucketKey, objectKey, filePath,
            () =>
            {
                Logger.IfEnabled?.LogFormat(modelFileName, $"Downloaded {typeDescription}");
                notification.Set($"Downloaded {typeDescription}", NotificationStatus.Complete);
                ResolveDownload();
            },
            error =>
            {
                Logger.IfEnabled?.LogFormat(modelFileName, error.ToStringDetailed($"Failed to Download {typeDescription}"));
                notification.Set($"Failed to Download {typeDescription}", NotificationStatus.Error);
                ResolveDownload();
                onError?.Invoke(error);
            },
            empty =>
            {
                Logger.IfEnabled?.LogFormat(modelFileName, $"Empty {typeDescription} Download Response");
                notification.Set($"Empty {typeDescription} Download Response", NotificationStatus.Error);
                ResolveDownload();
                onEmpty?.Invoke(empty);
            },
            (received, expected) =>
            {
                // Only this file's slot is updated; onProgress then sums all three.
                downloadReceived[index] = received;
                downloadExpected[index] = expected;
                onProgress?.Invoke();
            }, payload.Cancellation);

        // Local function capturing index, so each callback clears the flag of its own file.
        void ResolveDownload()
        {
            downloadingFlags[index] = false;
        }
    }

    void ClearFile(string filePath)
    {
        FileUtilities.TryDeleteFile(filePath);
    }
}
