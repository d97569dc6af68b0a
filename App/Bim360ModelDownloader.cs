/*
 * Turns a cloud-hosted model into SVF derivatives and passes it on to an SVF downloader, with all
 * work run as coroutines queued on two runners that share one coroutine runner. A
 * convert-and-download job first waits for login, then reuses a URN cached in PreviousData under
 * the model folder and request JSON, or else sends a conversion PUT and repeats it every two
 * real-time seconds until the manifest's progress reads "complete". Only a successful conversion
 * hands the payload to SvfModelDownloader. Thumbnail fetches and one-shot SVF conversions report
 * through callbacks. The web helpers are IEnumerator<T> routines whose Current is read after they
 * finish, and it is null when a request fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALVIDEX.Model.Forge.ModelDerivative;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class Bim360ModelDownloader : IBim360ModelDownloader, IDisposable
{
    /// <summary>
    /// Reports whether a login exists and adds credentials to each outgoing request.
    /// </summary>
    public readonly IMainToken MainToken;
    public readonly ISvfModelDownloader SvfModelDownloader;
    public readonly ICoroutineRunner Coroutines;
    
    /// <summary>
    /// Convert-and-download jobs are queued here, apart from thumbnail and one-shot conversion
    /// jobs.
    /// </summary>
    private IEnumeratorRunner ConvertAndDownloadRunner { get; }
    private IEnumeratorRunner ModelDerivativeRunner { get; }
    private readonly Dictionary<string, ConversionStatusPoller> StatusPollers = new Dictionary<string, ConversionStatusPoller>();
    /// <summary>
    /// Real-time wait between manifest polls, so it is not scaled by Time.timeScale.
    /// </summary>
    private readonly WaitForSecondsRealtime ProgressPollDelay = new WaitForSecondsRealtime(2);
    
    public static readonly FormattedLogger Logger = FormattedLogger.NamedWithTwoParameters(nameof(Bim360ModelDownloader), false);
    /// <summary>
    /// Static, so every instance reads and writes the same cache of converted URNs.
    /// </summary>
    public static readonly PreviousData<Bim360PreviousData> PreviousData = new PreviousData<Bim360PreviousData>();
    /// <summary>
    /// Trailing wait run after each thumbnail and one-shot conversion routine.
    /// </summary>
    private static readonly IEnumerator DelayWait = new WaitForSecondsRealtime(2);
    
    public Bim360ModelDownloader(IMainToken mainToken, ISvfModelDownloader svfModelDownloader, ICoroutineRunner coroutines)
    {
        MainToken = mainToken;
        SvfModelDownloader = svfModelDownloader;
        Coroutines = coroutines;
        
        ConvertAndDownloadRunner = new IEnumeratorRunner(10, Coroutines);
        ModelDerivativeRunner = new IEnumeratorRunner(10, Coroutines);
    }
    
    /// <summary>
    /// Disposes both runners.
    /// </summary>
    public void Dispose()
    {
        ConvertAndDownloadRunner.Dispose();
        ModelDerivativeRunner.Dispose();
    }
    
    /// <summary>
    /// Only queues the job, and the work starts when the runner schedules it.
    /// </summary>
    public void QueueConvertAndDownload(LoadPayload payload)
    {
        Logger.IfEnabled?.LogFormat(payload.ProjectObjectData.ModelFileName, "QueueConvertAndDownload");
        ConvertAndDownloadRunner.Queue(ConvertAndDownload(payload));
    }
    
    /// <summary>
    /// The request is built from the payload's URN, bucket key and object name, and the result is
    /// handed off only when Convert reports success.
    /// </summary>
    private IEnumerator ConvertAndDownload(LoadPayload payload)
    {
        yield return Authenticate(payload.Notification, payload.ProjectObjectData.ModelFileName);
        if (payload.CheckAndHandleCancellation()) yield break;
        
        ProjectObjectData projectObjectData = payload.ProjectObjectData;
        
        Bim360ConversionRequest conversion = new Bim360ConversionRequest()
        {
            urn = projectObjectData.ModelUrn,
            bucketKey = projectObjectData.ModelBucketKey,
            objectKey = projectObjectData.ModelObjectName,
        };
        
        using PooledReference<bool> success = PooledReference<bool>.Acquire(false);
        // Convert writes its outcome into the pooled flag, and the using declaration above returns
        // the flag to the pool when this coroutine ends.
        yield return Convert(payload, conversion, success);
        // When the flag is false, the payload has already been cancelled, or expired and
        // completed, inside Convert.
        if (success) SvfModelDownloader.QueueConvertAndDownload(payload);
    }
    
    /// <summary>
    /// Clears the flag first, so any early exit (a cancellation or a failed request) leaves it
    /// false.
    /// </summary>
    private IEnumerator Convert(LoadPayload payload, Bim360ConversionRequest conversion, Reference<bool> success)
    {
        success.value = false;
        
        ProjectObjectData projectObjectData = payload.ProjectObjectData;
        // The model folder and the serialized request together form the cache key. A second load
        // of the same file with the same urn, bucketKey and objectKey returns the stored URN
        // without any web request.
        string modelFolder = DirectModelDownloader.GetModelFolder(projectObjectData.ModelFileName);
        string conversionJson = JsonConvert.SerializeObject(conversion);
        
        if (PreviousData.GetPreviousData(modelFolder, conversionJson, out Bim360PreviousData previous))
        {
            Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, "ACC Conversion Previously Completed");
            payload.Notification.AddSubNotification("ACC Conversion Previously Completed", NotificationStatus.Success);
            // Replaces the payload's URN with the cached derivative URN, so the SVF downloader
            // reads that URN.
            projectObjectData.ModelUrn = previous.urn;
            success.value = true;
            yield break;
        }
        
        Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, "ACC Conversion Initializing");
        ISubNotification notification = payload.Notification.AddSubNotification("ACC Conversion Initializing");

        // The request's Current after it finishes is the parsed manifest, or null on a non-200
        // response or bad JSON.
        IEnumerator<Manifest> webRequest = SendConversionRequest(conversion);
        yield return webRequest;
        
        Manifest manifest = webRequest.Current;
        if (payload.CheckAndHandleCancellation()) yield break;
        
        // Expiring and completing the payload ends the load instead of leaving it pending.
        if (manifest == null)
        {
            notification.Set("ACC Conversion Failed To Initialize", NotificationStatus.Error);
            payload.Expire();
            payload.Complete();
            yield break;
        }
        
        if (manifest.progress != "complete") Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, "ACC Conversion Polling Status");
        
        // Loops until progress reads "complete". A null manifest from a failed poll also ends the
        // loop and is handled below.
        while (manifest != null && manifest.progress != "complete")
        {
            notification.Set($"ACC Conversion Progress: {manifest?.progress}");
            yield return ProgressPollDelay;
            
            if (payload.CheckAndHandleCancellation()) yield break;
            // Each later request carries the URN from the last manifest, not the payload's
            // original one.
            conversion.urn = manifest.urn;
            webRequest = SendConversionRequest(conversion);
            yield return webRequest;
            manifest = webRequest.Current;
            
            if (payload.CheckAndHandleCancellation()) yield break;
        }
        
        // A manifest whose progress is complete can still carry a "failed" status.
        if (manifest == null || manifest.status == "failed")
        {
            notification.Set("ACC Conversion Failed", NotificationStatus.Error);
            payload.Expire();
            payload.Complete();
            yield break;
        }
        
        // The cache is written only on success, so a failed model is converted again on its next
        // load.
        PreviousData.WritePreviousData(modelFolder, conversionJson, new Bim360PreviousData() { urn = manifest.urn});
        projectObjectData.ModelUrn = manifest.urn;
        success.value = true;
        
        notification.Set("ACC Conversion Complete", NotificationStatus.Success);
        Logger.IfEnabled?.LogFormat(projectObjectData.ModelFileName, "ACC Conversion Complete");
    }
    
    /// <summary>
    /// Returns at once when already logged in. Otherwise it checks once per frame with no timeout.
    /// rootNotification may be null, so the notification calls are null-conditional.
    /// </summary>
    private IEnumerator Authenticate(IRootNotification rootNotification, string fileName)
    {
        Logger.IfEnabled?.LogFormat(fileName, "Checking IsAuthenticated");
        
        if (!MainToken.IsAuthenticated())
        {
            Logger.IfEnabled?.LogFormat(fileName, "Not Authenticated. Awaiting Login.");
            
            ISubNotification loginNotification = rootNotification?.AddSubNotification("Awaiting AADToken Login", NotificationStatus.Inform, true);
            while (!MainToken.IsAuthenticated()) yield return null;
            loginNotification?.Set("AADToken Login Complete", NotificationStatus.Success);
            
            Logger.IfEnabled?.LogFormat(fileName, "Login Complete");
        }
    }
    
    public void GetThumbnail(string modelUrn, string derivativeUrn, Action<Texture2D> onComplete) =>
        ModelDerivativeRunner.Queue(GetThumbnailRoutine(modelUrn, derivativeUrn, onComplete));
    
    private IEnumerator GetThumbnailRoutine(string modelUrn, string derivativeUrn, Action<Texture2D> onComplete)
    {
        // Uses the text after the URN's last path separator as a label in log lines.
        string fileName = System.IO.Path.GetFileName(derivativeUrn);
        
        // Default notification, so the wait for login shows nothing in the UI.
        yield return Authenticate(default, fileName);
        
        Logger.IfEnabled?.LogFormat(fileName, "ACC Thumbnail Get Started");
        
        {
            IEnumerator<Texture2D> webRequest = SendThumbnailRequest(modelUrn, derivativeUrn);
            yield return webRequest;
            
            Texture2D texture = webRequest.Current;
            if (texture != null) Logger.IfEnabled?.LogFormat(fileName, "ACC Thumbnail Get Success");
            
            // The callback runs on failure too, with a null texture.
            onComplete?.Invoke(texture);
        }
        
        yield return DelayWait;
    }
    
    /// <summary>
    /// Posts both URNs as JSON to the consumption API and decodes the response body as a texture.
    /// </summary>
    private IEnumerator<Texture2D> SendThumbnailRequest(string modelUrn, string derivativeUrn)
    {
        Dictionary<string, string> content = new Dictionary<string, string>
        {
            { "modelUrn", modelUrn },
            { "derivativeUrn", derivativeUrn },
        };
        
        string uri = LorsaniaCloud.ConsumptionAPI.GetModelDerivative;
        string data = JsonConvert.SerializeObject(content);
        
        using UnityWebRequest request = UnityWebRequest.Post(uri, data, "application/json");
        using DownloadHandlerTexture downloadHandler = new DownloadHandlerTexture();
        // Attaching the texture handler makes the response decode into downloadHandler.texture.
        request.downloadHandler = downloadHandler;
        
        MainToken.Authenticate(request);
        request.SetRequestHeader("Content-Type", "application/json");
        request.SendWebRequest();
        
        while (!request.isDone) yield return null;
        
        // Any code other than 200 is logged and ends the routine with Current null.
        if (request.responseCode != 200)
        {
            Debug.LogError($"ACC Thumbnail Get Failed:" + $" ({request.responseCode}) {request.downloadHandler.text}");
            yield break;
        }

        Texture2D texture = downloadHandler.texture;
        yield return texture;
    }
    
    /// <summary>
    /// Sends one conversion request with no polling. The callback gets the first manifest or null.
    /// </summary>
    public void ConvertToSvf(IRootNotification rootNotification, string fileName, string bucketKey, string objectKey, Action<Manifest> onComplete) =>
        ModelDerivativeRunner.Queue(ConvertToSvfRoutine(rootNotification, fileName, bucketKey, objectKey, onComplete));
    
    private IEnumerator ConvertToSvfRoutine(IRootNotification rootNotification, string fileName, string bucketKey, string objectKey, Action<Manifest> onComplete)
    {
        yield return Authenticate(rootNotification, fileName);
        
        // No urn is set, so the request names only the bucket and object.
        Bim360ConversionRequest conversion = new Bim360ConversionRequest()
        {
            bucketKey = bucketKey,
            objectKey = objectKey,
        };
        
        Logger.IfEnabled?.LogFormat(fileName, "ACC Conversion Initializing");
        ISubNotification notification = rootNotification?.AddSubNotification("ACC Conversion Initializing");

        {
            IEnumerator<Manifest> webRequest = SendConversionRequest(conversion);
            yield return webRequest;
            
            Manifest manifest = webRequest.Current;
            if (manifest == null)
            {
                // Only a warning, and no payload is expired, because this path has no payload.
                notification?.Set("ACC Conversion Failed To Initialize", NotificationStatus.Warning);
            }
            else
            {
                notification?.Set("ACC Conversion Initialized", NotificationStatus.Success);
                Logger.IfEnabled?.LogFormat(fileName, "ACC Conversion Initialized");
            }
            
            onComplete?.Invoke(manifest);
        }
        
        yield return DelayWait;
    }
    
    /// <summary>
    /// Sends the request as a JSON PUT and waits frame by frame for it to finish.
    /// </summary>
    private IEnumerator<Manifest> SendConversionRequest(Bim360ConversionRequest conversion)
    {
        string uri = LorsaniaCloud.ConsumptionAPI.ConvertBim360ToSvf;
        string data = JsonConvert.SerializeObject(conversion);
        
        using UnityWebRequest request = UnityWebRequest.Put(uri, data);
        
        MainToken.Authenticate(request);
        request.SetRequestHeader("Content-Type", "application/json");
        request.SendWebRequest();
        
        while (!request.isDone) yield return null;
        
        if (request.responseCode != 200)
        {
            Debug.LogError($"ACC Conversion Web Request Failed:" + $" ({request.responseCode}) {request.downloadHandler.text}");
            yield break;
        }
        
        Manifest manifest = null;
        
        // A body that does not parse is logged and yields a null manifest.
        try
        {
            manifest = JsonConvert.DeserializeObject<Manifest>(request.downloadHandler.text);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        
        yield return manifest;
    }
}
