/*
 * Checks a conversion's status URL once per GetStatus call and records the outcome in IsComplete
 * and Result, so a caller keeps calling until IsComplete is true. Each call GETs ProgressUrl and
 * parses only 200–202 responses. Any other code, or unparsable JSON, counts as failure and expires
 * the payload. A successful status stores its output. Otherwise the shared sub-notification text
 * is updated whenever the status changes, and the conversion times out after 30 minutes spent in
 * Running.
 */
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class ConversionStatusPoller
{
    private readonly string ConvertRequestId;
    private readonly string ProgressUrl;
    private readonly LoadPayload Payload;
    
    private string Name => Payload.ProjectObjectData.ModelFileName;
    
    /// <summary>
    /// Set only when the status reports success, so it stays null after failure or timeout.
    /// </summary>
    public ConversionStatus.Output Result { get; private set; }
    public bool IsComplete { get; private set; }
    
    /// <summary>
    /// Nullable, so the first status seen always differs from it and is shown.
    /// </summary>
    private DurableStatus? _lastProgressDescription;
    /// <summary>
    /// Stays zero until Running is seen, and the timeout check is skipped while it is zero.
    /// </summary>
    private float _startedRunningTime;
    private ISubNotification _subNotification = null;
    
    public ConversionStatusPoller(string convertRequestId, string progressUrl, LoadPayload payload)
    {
        ConvertRequestId = convertRequestId;
        ProgressUrl = progressUrl;
        Payload = payload;
        
        Logger.IfEnabled?.LogFormat(Name, "Initializing");
    }
    
    public static readonly FormattedLogger Logger = FormattedLogger.NamedWithTwoParameters(nameof(ConversionStatusPoller), false);
    
    public IEnumerator GetStatus()
    {
        // Created on the first call and reused on later ones, so every poll updates one
        // notification.
        if (_subNotification == null) _subNotification = Payload.Notification.AddSubNotification("Requesting Conversion Status", NotificationStatus.Inform, true);
        using UnityWebRequest request = UnityWebRequest.Get(ProgressUrl);
        
        Logger.IfEnabled?.LogFormat(Name, $"Requesting Conversion Status For: {ConvertRequestId}");
        request.SendWebRequest();
        
        while (!request.isDone) yield return null;
        ConversionStatus status = null;
        
        Logger.IfEnabled?.LogFormat(Name, $"Conversion Status Response Code: {request.responseCode}");
        // A 202 response is parsed like a 200 response.
        if (request.responseCode is >= 200 and <= 202)
        {
            try
            {
                status = JsonConvert.DeserializeObject<ConversionStatus>(request.downloadHandler.text);
            }
            catch (System.Exception e)
            {
                status = null;
                Debug.LogException(e);
            }
        }
        
        if (status == null)
        {
            _subNotification.Set("Failed to Request Conversion Status", NotificationStatus.Error);
            Debug.LogError($"Conversion Status Request Failed:" + $" ({request.responseCode}) {request.downloadHandler.text}");
            
            Payload.Expire();
            IsComplete = true;
            yield break;
        }
        
        if (status.IsFailed())
        {
            Debug.LogError($"Failed to convert file: {status.runtimeStatus}");
            _subNotification.Set("Failed to Convert Model", NotificationStatus.Error);
            
            Payload.Expire();
            IsComplete = true;
            yield break;
        }
        
        if (status.IsSuccessful())
        {
            Logger.IfEnabled?.LogFormat(Name, $"Conversion Done");
            _subNotification.Set("Converted Model", NotificationStatus.Success);
            Result = status.output;
            IsComplete = true;
            yield break;
        }
        
        Logger.IfEnabled?.LogFormat(Name, status.runtimeStatus.ToString());
        // The text and the timer change only when the status changes.
        if (status.runtimeStatus != _lastProgressDescription)
        {
            // Entering Running again restarts the clock.
            if (status.runtimeStatus == DurableStatus.Running) _startedRunningTime = Time.realtimeSinceStartup;
            _lastProgressDescription = status.runtimeStatus;
            _subNotification.Text = status.runtimeStatus.ToString();
        }
        
        // 30 × 60 = 1800 seconds. With Running first seen at 100 s, a poll at 1901 s gives 1801 >
        // 1800 and times out.
        const float kTimeout = 30 * 60;
        if (_startedRunningTime > 0 && Time.realtimeSinceStartup - _startedRunningTime > kTimeout)
        {
            _subNotification.Set("Conversion Timed Out", NotificationStatus.Error);
            Debug.LogError($"Failed to convert file: Timeout");
            
            Payload.Expire();
            IsComplete = true;
        }
    }
}
