/*
 * Connects to a per-tenant SignalR hub in two steps. Startup first calls the events API negotiate
 * endpoint, sending authentication, tenant and user headers, to get a hub URL and access token. It
 * then builds and starts a WebSockets hub connection with them. The URL and token stay cached, so
 * later Startup calls skip negotiation until Reset clears them. SubscribeTo forwards event arrays
 * from a named hub method to ReceiveEvents and needs the connection Startup built. Failures set a
 * ConnectionError message and throw ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;

public abstract class TenantEventSignalR : IEventSignalR
{
    /// <summary>
    /// Set after a failed negotiate, so later attempts run without the 5-second limit; Reset clears
    /// it only when a connection exists.
    /// </summary>
    private bool _hasFailedNegotiate;
    private string _hubUrl;
    private string _hubAccessToken;
    private HubConnection _hubConnection;

    /// <summary>
    /// All Events received via SignalR.
    /// </summary>
    public event Action<IEvent[]> ReceiveEvents = events => { };

    public readonly ITenantIdProvider TenantId;
    public readonly IAuthenticationApi AuthApi;

    /// <summary>
    /// False before Startup, after Reset and after a failed connect, because _hubConnection is null
    /// in those cases.
    /// </summary>
    public bool IsConnected => _hubConnection != null && _hubConnection.State == HubConnectionState.Connected;

    private EventsAPI API => LorsaniaCloud.EventsAPI;

    public TenantEventSignalR(ITenantIdProvider tenantId, IAuthenticationApi authApi)
    {
        TenantId = tenantId;
        AuthApi = authApi;
    }

    private async Task GetHubConnectionInfo()
    {
        using (UnityWebRequest www = UnityWebRequest.Get(API.Negotiate(TenantId.TenantId)))
        {
            // Only the first attempt, or one after a Reset that cleared the flag, gets the
            // 5-second limit; after a failure no timeout is set here.
            if (!_hasFailedNegotiate)
            {
                // Manual timeout since the first one is probably a bit massively worse.
                www.timeout = 5;
            }
            AuthApi.Authenticate(www);
            www.SetRequestHeader("x-add-tenant-id", TenantId.TenantId.ToString());
            www.SetRequestHeader("x-add-user-id", AuthApi.GetUserId());

            await www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"{www.result}, {www.error}, {www.downloadHandler.text}");
                _hasFailedNegotiate = true;
                var error = "Could not negotiate with event sourcing api";
                ConnectionError.TrySetError(error);
                throw new ApplicationException(error);
            }

            // Expects a JSON object with string "url" and "accessToken" members; a missing or
            // non-string member fails negotiation.
            var responseJsonDictionary = Json.Deserialize(www.downloadHandler.text) as Dictionary<string, object>;
            if (!responseJsonDictionary.TryGetValue("url", out object url)
                || !responseJsonDictionary.TryGetValue("accessToken", out object accessToken)
                || !(url is string hubUrl) || !(accessToken is string hubAccessToken))
            {
                var error = "Could not retrieve required items from event sourcing negotiation";
                ConnectionError.TrySetError(error);
                throw new ApplicationException(error);
            }

            // Cached so Startup can connect again without a new negotiate.
            _hubUrl = hubUrl;
            _hubAccessToken = hubAccessToken;
        }
    }

    private async Task ConnectToHub()
    {
        try
        {
            // Building and starting happen on a thread-pool thread through Task.Run, off Unity's
            // main thread.
            await Task.Run(async () =>
            {
                _hubConnection = new HubConnectionBuilder()
                    .WithUrl(_hubUrl, HttpTransportType.WebSockets, options =>
                    {
                        options.AccessTokenProvider = () => Task.FromResult(_hubAccessToken);
                        // Negotiation already happened against the events API, and SignalR allows
                        // skipping it only with the WebSockets transport chosen above.
                        options.SkipNegotiation = true;

                        options.AddUnityProxy();
                    })
                    .Build();
               // += adds the default to the current value, which starts at that default, so
               // handshake and server timeouts become 30 s and 60 s.
               _hubConnection.HandshakeTimeout += HubConnection.DefaultHandshakeTimeout;
               _hubConnection.ServerTimeout += HubConnection.DefaultServerTimeout;

                // The handler only logs; nothing here reconnects after a close.
                _hubConnection.Closed += HubConnectionClosed;

                await _hubConnection.StartAsync();
            });
        }
        catch (Exception ex)
        {
            // The half-built connection is disposed and the field nulled, so IsConnected reports
            // false and a later Startup builds a new one.
            Debug.LogException(ex);

            var error = "Could not start the Hub Connection";
            ConnectionError.TrySetError(error);

            if (_hubConnection != null)
            {
                await _hubConnection.DisposeAsync();
            }

            _hubConnection = null;

            throw new ApplicationException(error);
        }
    }

    private async Task HubConnectionClosed(Exception exception)
    {
        // Waits for a Unity update before logging.
        await new WaitForUpdate();

        if (exception == null)
        {
            Debug.Log("Connection closed without error.");
        }
        else
        {
            Debug.LogException(exception);
        }
    }

    public async Task Startup()
    {
        // Negotiates only when either cached value is missing; a cached pair is reused as is.
        if (string.IsNullOrEmpty(_hubUrl) || string.IsNullOrEmpty(_hubAccessToken))
        {
            await GetHubConnectionInfo();
        }

        await ConnectToHub();
    }

    public void SubscribeTo(string eventName)
    {
        // Throws NullReferenceException before a successful Startup, and each call adds another
        // handler, so subscribing twice to one name delivers each batch twice.
        _hubConnection.On<BaseEvent[]>(eventName, events => ReceiveEvents(events));
    }

    public async Task Reset()
    {
        // Clearing these makes the next Startup negotiate again.
        _hubUrl = _hubAccessToken = null;

        // Returns early with nothing connected, after the cached negotiate data is cleared.
        if (_hubConnection == null)
        {
            return;
        }

        // Reached only when a connection exists, so with none the failed-negotiate flag is kept.
        _hasFailedNegotiate = false;

        await _hubConnection.DisposeAsync();
        _hubConnection = null;
    }
}
