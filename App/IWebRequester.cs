/*
 * Declares GET, POST and PUT requests to a URI. Each is tied to a notification and passes the
 * finished UnityWebRequest to a callback; POST and PUT also send a data object.
 */
using System;
using UnityEngine.Networking;

public interface IWebRequester
{
    void Get(IRootNotification notification, string uri, Action<UnityWebRequest> onComplete);
    void Post(IRootNotification notification, object data, string uri, Action<UnityWebRequest> onComplete);
    void Put(IRootNotification notification, object data, string uri, Action<UnityWebRequest> onComplete);
}
