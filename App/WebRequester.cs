/*
 * Sends JSON web requests through a coroutine runner, authenticating each with the main token and
 * reporting progress to an optional notification. GET, POST and PUT share one coroutine that waits
 * for the response, reports the outcome and hands the request to the callback.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;


public class WebRequester : IWebRequester
{
    public readonly IMainToken MainToken;
    public readonly ICoroutineRunner Coroutines;


    public WebRequester(IMainToken mainToken, ICoroutineRunner coroutines)
    {
        MainToken = mainToken;
        Coroutines = coroutines;
    }

    public void Get(IRootNotification notification, string uri, System.Action<UnityWebRequest> onComplete)
    {
        var request = UnityWebRequest.Get(uri);

        Coroutines.StartCoroutine(SendRequestCoroutine(notification, request, onComplete));
    }

    public void Post(IRootNotification notification, object data, string uri, System.Action<UnityWebRequest> onComplete)
    {
        SendRequest("POST", notification, data, uri, onComplete);
    }

    public void Put(IRootNotification notification, object data, string uri, System.Action<UnityWebRequest> onComplete)
    {
        SendRequest("PUT", notification, data, uri, onComplete);
    }

    private void SendRequest(string method, IRootNotification notification, object data, string uri, System.Action<UnityWebRequest> onComplete)
    {
        string postData = JsonConvert.SerializeObject(data);
        // UnityWebRequest.Put builds a request with the JSON as its raw body; overwriting method
        // lets POST reuse it with the same body.
        var request = UnityWebRequest.Put(uri, postData);
        request.method = method;

        Coroutines.StartCoroutine(SendRequestCoroutine(notification, request, onComplete));
    }

    private System.Collections.IEnumerator SendRequestCoroutine(IRootNotification notification, UnityWebRequest request, System.Action<UnityWebRequest> onComplete)
    {
        // The request is disposed right after onComplete returns, so callbacks must read the
        // response before returning.
        using (request)
        {
            notification?.AddSubNotification("Serializing");
            request.SetRequestHeader("Content-Type", "application/json");
            MainToken.Authenticate(request);

            notification?.AddSubNotification("Sending Web Request");
            yield return request.SendWebRequest();

            // Only status 200 counts as success; any other code, such as 201 or 204, takes the
            // failure path.
            if (request.responseCode == 200)
            {
                notification?.AddSubNotification("Web Request Successful", NotificationStatus.Success);
            }
            else
            {
                HandleFailedRequest(request, notification);
            }

            notification?.DeactivateAfterTime(clear:false);

            // Called after failures too, so callers must check the response code themselves.
            onComplete?.Invoke(request);
        }
    }


    public static void HandleFailedRequest(UnityWebRequest request, IRootNotification notification)
    {
        // A failed PUT answered with 404 gives "PUT Request Failed 404"; the notification gets
        // this short text while the log adds the error and response body.
        var text = $"{request.method} Request Failed {request.responseCode}";

        notification?.AddSubNotification(text, NotificationStatus.Error);

        text += $":\n- Error: {request.error}" +
                $"\n- Text: {request.downloadHandler.text}";
        
        Debug.LogError(text);
    }
}
