/*
 * Queues per-model jobs that wait for login, request a server-side conversion to GLB, poll until
 * it finishes, store the resulting bucket and object keys on the project data and then hand the
 * payload to the direct downloader. Results are cached per model folder under the serialized
 * request, so an identical request skips the server. Pollers are kept by request id and shared.
 * The job holding the polling flag serves them one at a time in rotation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

public class SvfModelDownloader : ISvfModelDownloader, IDisposable {
  public static readonly FormattedLogger Logger =
      FormattedLogger.NamedWithTwoParameters("SvfModelDownloader", false);
  /// <summary>
  /// Cache of past conversion results, looked up by model folder and request JSON.
  /// </summary>
  public static readonly PreviousData<SvfPreviousData> PreviousData = new();

  public readonly IMainToken MainToken;
  public readonly IDirectModelDownloader ModelDownloader;
  public readonly ICoroutineRunner Coroutines;

  // coroutine queue & runner
  IEnumeratorRunner ConvertAndDownloadRunner { get; }

  /// <summary>
  ///   | convert-request-id | status-poller |
  /// </summary>
  private readonly Dictionary<string, ConversionStatusPoller> StatusPollers = new();
  /// <summary>
  /// Lets only one coroutine poll at a time; the others wait a second and return.
  /// </summary>
  private bool _isPollingFlag;

  /// <summary>
  /// Round-robin position into StatusPollers, wrapped back to zero when it passes the end.
  /// </summary>
  private int _nextStatusPollerIndex;

  private ConvertAPI API => LorsaniaCloud.ConvertAPI;

  public SvfModelDownloader(IMainToken mainToken, IDirectModelDownloader modelDownloader,
    ICoroutineRunner coroutines) {
    MainToken = mainToken;
    ModelDownloader = modelDownloader;
    Coroutines = coroutines;

    ConvertAndDownloadRunner = new IEnumeratorRunner(100, Coroutines);
  }

  public void Dispose() {
    ConvertAndDownloadRunner.Dispose();
  }

  public void QueueConvertAndDownload(LoadPayload payload) {
    Logger.IfEnabled?.LogFormat(payload.ProjectObjectData.ModelFileName, "QueueConvertAndDownload");
    ConvertAndDownloadRunner.Queue(ConvertAndDownload(payload));
  }

  private IEnumerator ConvertAndDownload(LoadPayload payload) {
    yield return Authenticate(payload);
    // Stops if the payload was cancelled while waiting for login.
    if (payload.CheckAndHandleCancellation()) yield break;

    var conversion = new SvfConversionRequest {
      bucketPrefix = API.BucketPrefix,
      urn = payload.ProjectObjectData.ModelUrn,
      entityIds = payload.ProjectObjectData.EntityIds
    };

    // The pooled bool box lets the nested Convert coroutine report its outcome back here. It is
    // released when this method ends.
    using var success = PooledReference<bool>.Acquire(false);
    yield return Convert(payload, conversion, success);

    // Failed conversions never reach the downloader; their payloads were already completed with
    // failure inside Convert.
    if (success) ModelDownloader.QueueDownload(payload);
  }

  /// <summary>
  /// Yields once per frame until the token is authenticated, with no timeout. The login
  /// notification appears only if the job actually had to wait.
  /// </summary>
  public IEnumerator Authenticate(LoadPayload payload) {
    ProjectObjectData data = payload.ProjectObjectData;
    Logger.IfEnabled?.LogFormat(data.ModelFileName, "Checking IsAuthenticated");
    if (!MainToken.IsAuthenticated()) {
      Logger.IfEnabled?.LogFormat(data.ModelFileName, "Not Authenticated. Awaiting Login.");
      ISubNotification loginNotification =
          payload.Notification.AddSubNotification("Awaiting AADToken Login");

      while (!MainToken.IsAuthenticated()) yield return null;

      loginNotification.Set("AADToken Login Complete");
      Logger.IfEnabled?.LogFormat(data.ModelFileName, "Login Complete");
    }
  }

  public IEnumerator Convert(LoadPayload payload,
      SvfConversionRequest conversion, Reference<bool> success) {
    // Cleared first so that every early exit reports failure.
    success.value = false;

    ProjectObjectData data = payload.ProjectObjectData;
    string modelFolder = DirectModelDownloader.GetModelFolder(data.ModelFileName);
    string jsonData = JsonConvert.SerializeObject(conversion);

    // A hit needs the same folder and identical request JSON, so different entity ids force a new
    // conversion.
    if (PreviousData.GetPreviousData(modelFolder, jsonData,
      out SvfPreviousData previousModel)) {
      Logger.IfEnabled?.LogFormat(data.ModelFileName, "Already Converted Model");
      payload.Notification.AddSubNotification("Already Converted Model",
        NotificationStatus.Complete, false);

      // objectKey1, 2 and 3 hold the GLB, mapping and properties keys, as written after a fresh
      // conversion below.
      data.ModelBucketKey = previousModel.bucketKey;
      data.ModelObjectName = previousModel.objectKey1;
      data.MappingObjectName = previousModel.objectKey2;
      data.PropertiesBucketKey = previousModel.bucketKey;
      data.PropertiesObjectName = previousModel.objectKey3;

      success.value = true;
      yield break;
    }

    Logger.IfEnabled?.LogFormat(data.ModelFileName, "Initializing Model Conversion");
    ISubNotification conversionNotification =
        payload.Notification.AddSubNotification("Initializing Model Conversion",
          NotificationStatus.InProgress, false);

    using UnityWebRequest webRequest =
        UnityWebRequest.Put(API.ConvertSvfToGlb, jsonData);

    // Put builds the request with the JSON as its upload body; the method is then switched to
    // POST.
    webRequest.method = "POST";
    MainToken.Authenticate(webRequest, "Bearer {0}");
    webRequest.SetRequestHeader("Content-Type", "application/json");
    webRequest.SendWebRequest();

    Logger.IfEnabled?.LogFormat(data.ModelFileName, "Sending Conversion Web Request");
    // Checks for cancellation every frame while the request runs.
    while (!webRequest.isDone) {
      yield return null;
      if (payload.CheckAndHandleCancellation()) yield break;
    }

    ConversionStatus status = null;
    Logger.IfEnabled?.LogFormat(data.ModelFileName,
      "Conversion Web Request Response Code " + webRequest.responseCode);
    // Only a 200 response is parsed. Any other code, or unparsable JSON, leaves status null and
    // takes the failure branch.
    if (webRequest.responseCode == 200) {
      try {
        status = JsonConvert.DeserializeObject<ConversionStatus>(webRequest.downloadHandler.text);
      }
      catch (Exception e) {
        status = null;
        Debug.LogException(e);
      }
    }

    if (status == null) {
      conversionNotification.Set("Failed To Initialize Conversion", NotificationStatus.Error);
      Debug.LogError("Failed to initialize conversion:" +
                     $" ({webRequest.responseCode}) {webRequest.downloadHandler.text}");
      payload.Expire();
      payload.Complete(null, false);
      yield break;
    }

    Logger.IfEnabled?.LogFormat(data.ModelFileName, "Polling Conversion Status");

    ConversionStatus.Output output;
    // A conversion already finished on the first response is used directly without polling.
    if (status.IsSuccessful()) {
      output = status.output;
    }
    else {
      // The same instance id reuses an existing poller, so jobs waiting on one conversion share
      // it.
      ConversionStatusPoller statusPoller =
          CreateStatusPoller(status.instanceId, status.httpManagement.statusQueryGetUri, payload);
      // Each turn may poll another job's poller or only wait. The loop ends once any job's polling
      // completes this poller.
      while (!statusPoller.IsComplete) {
        yield return PollStatuses();
        if (payload.CheckAndHandleCancellation()) yield break;
      }

      Logger.IfEnabled?.LogFormat(data.ModelFileName,
        "StatusPoller Result " + statusPoller.Result?.status);
      // A null Result means the conversion did not produce output.
      if (statusPoller.Result == null) {
        payload.Complete(null, false);
        yield break;
      }

      output = statusPoller.Result;
    }

    // Cached before the keys are stored, so the next identical request takes the cache path.
    PreviousData.WritePreviousData(modelFolder, jsonData, new SvfPreviousData {
      bucketKey = output.bucketKey,
      objectKey1 = output.glbKey,
      objectKey2 = output.mappingKey,
      objectKey3 = output.propertiesKey
    });

    data.ModelBucketKey = output.bucketKey;
    data.ModelObjectName = output.glbKey;
    data.MappingObjectName = output.mappingKey;
    data.PropertiesBucketKey = output.bucketKey;
    data.PropertiesObjectName = output.propertiesKey;
    success.value = true;
    conversionNotification.Set("Model Conversion Complete");
    Logger.IfEnabled?.LogFormat(data.ModelFileName, "Model Conversion Complete");
  }

  private ConversionStatusPoller CreateStatusPoller(string convertRequestId,
      string progressUrl, LoadPayload payload) {
    if (!StatusPollers.TryGetValue(convertRequestId, out ConversionStatusPoller statusPoller)) {
      statusPoller =
        new ConversionStatusPoller(convertRequestId, progressUrl, payload);
      StatusPollers.Add(convertRequestId, statusPoller);
    }

    return statusPoller;
  }

  private IEnumerator PollStatuses() {
    if (_isPollingFlag) {
      yield return new WaitForSeconds(1f);
      yield break;
    }

    _isPollingFlag = true;
    // Removals can leave the position past the end. For example, with Count 2 and index 2 it wraps
    // to 0.
    if (_nextStatusPollerIndex >= StatusPollers.Count)
      _nextStatusPollerIndex = 0;

    var i = 0;
    string statusPollerKey = null;
    ConversionStatusPoller statusPoller = null;
    // The dictionary has no positional access, so its entries are walked up to the chosen
    // position.
    foreach ((string key, ConversionStatusPoller value) in StatusPollers) {
      if (i++ != _nextStatusPollerIndex) continue;

      statusPollerKey = key;
      statusPoller = value;
      break;
    }

    // Advances even when no poller was found, so the next call moves on.
    _nextStatusPollerIndex++;
    if (statusPoller != null) {
      yield return statusPoller.GetStatus();
      // Finished pollers are dropped here. The waiting job still holds its reference and reads
      // Result from it.
      if (statusPoller.IsComplete) StatusPollers.Remove(statusPollerKey);

      // Waiting while still holding the flag spaces consecutive status requests at least two
      // seconds apart.
      yield return new WaitForSeconds(2f);
    }

    _isPollingFlag = false;
  }
}
