/*
 * Sends and receives project events for the current tenant. Outgoing events queue in SendEvents,
 * and on each update tick ProcessEventQueues posts the whole queue as one HTTP batch from a
 * coroutine. Incoming events from the two hub connections are buffered under a lock and
 * dispatched, sorted by id and without repeats, only when no batch is in flight and receiving is
 * not paused. Catch-up loads fetch event ranges over HTTP and dispatch them directly. Startup must
 * run before LoadProject, and Reset clears all queues and detaches from the hubs and the update
 * loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

public class UnityEventService : IEventService, IDisposable
{
    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check.
    /// </summary>
    public event EventReceivedDelegate OnEventReceived = delegate { };
    public bool IsConnected => TenantSignalR.IsConnected;
    
    public readonly ITenantIdProvider TenantId;
    public readonly IAuthenticationApi AuthApi;
    public readonly IOfflineMode OfflineMode;
    public readonly IGlobalCoroutineRunner Coroutines;
    /// <summary>
    /// Holds back dispatch of hub events while a catch-up load runs, so the loaded history goes out
    /// first.
    /// </summary>
    private bool _pauseReceivingEvents = false;
    private readonly IEventSignalR TooltipSignalR;
    private readonly IEventSignalR TenantSignalR;
    private string _currentProject;
    
    ISet<object> IEventService.PauseSet { get; set; } = new HashSet<object>();

    /// <summary>
    /// Takes the chosen tenant's id and hub connection, the tooltip tenant's hub connection and the
    /// main sign-in, as the global installer binds them.
    /// </summary>
    public UnityEventService(ICurrentTenantIdProvider tenantId, IMainToken authApi, IOfflineMode offlineMode, IGlobalCoroutineRunner coroutines,
        ITooltipTenantEventSignalR tooltipSignalR, ICurrentTenantEventSignalR tenantSignalR)
    {
        TenantId = tenantId;
        AuthApi = authApi;
        OfflineMode = offlineMode;
        Coroutines = coroutines;
        TooltipSignalR = tooltipSignalR;
        TenantSignalR = tenantSignalR;
    }
    
    private EventsAPI API => LorsaniaCloud.EventsAPI;

    /// <summary>
    /// Only ReceivedEvents is guarded by this lock, because the hub callbacks append to it.
    /// </summary>
    private readonly object ReceivedEventsLock = new object();
    private readonly List<EventAndActions> SendEvents = new List<EventAndActions>();
    /// <summary>
    /// Batches whose POST has not finished; while any remain, received events stay buffered.
    /// </summary>
    private readonly List<EventAndActions[]> SendingEvents = new List<EventAndActions[]>();
    private readonly List<IEvent> ReceivedEvents = new List<IEvent>();
    /// <summary>
    /// Server ids returned for events sent from here, used to mark their echoes as local.
    /// </summary>
    private readonly HashSet<ulong> LocalEventIds = new HashSet<ulong>();
    private readonly HashSet<ulong> ProcessedEventIds = new HashSet<ulong>();
    
    public void Dispose()
    {
        TooltipSignalR.ReceiveEvents -= ReceiveEvents;
        TenantSignalR.ReceiveEvents -= ReceiveEvents;
        Coroutines.RemoveUpdateAction(ProcessEventQueues);
    }

    /// <summary>
    /// Queued events get their failure callback. In-flight batches are only dropped from tracking;
    /// their coroutines still finish and run their own callbacks.
    /// </summary>
    public async Task Reset()
    {
        var droppedEvents = SendEvents.ToArray();
        SendEvents.Clear();
        foreach (var tuple in droppedEvents) tuple.OnFailure?.Invoke();
        SendingEvents.Clear();
        lock (ReceivedEventsLock)
        {
            ReceivedEvents.Clear();
        }
        LocalEventIds.Clear();
        ProcessedEventIds.Clear();

        await Task.WhenAll(TooltipSignalR.Reset(), TenantSignalR.Reset());
        // Handlers are detached after the hubs reset, so Startup can attach them again without
        // doubling them.
        TooltipSignalR.ReceiveEvents -= ReceiveEvents;
        TenantSignalR.ReceiveEvents -= ReceiveEvents;
        Coroutines.RemoveUpdateAction(ProcessEventQueues);
    }

    public async Task Startup()
    {
        // In offline mode nothing is attached, so queued sends and hub events are never processed.
        if (OfflineMode.Value) return;
        
        // Handlers and the update action are attached before the connections start, so events
        // arriving during startup are buffered, not lost.
        TooltipSignalR.ReceiveEvents += ReceiveEvents;
        TenantSignalR.ReceiveEvents += ReceiveEvents;
        Coroutines.AddUpdateAction(ProcessEventQueues);

        await Task.WhenAll(TooltipSignalR.Startup(), TenantSignalR.Startup());
        TooltipSignalR.SubscribeTo("tooltip");
        TenantSignalR.SubscribeTo("project");
    }

    public void ClearProject()
    {
        _currentProject = null;
    }
    
    public Task LoadProject(string projectId)
    {
        // A null or empty id, no connection or offline mode leaves _currentProject unchanged.
        if (!IsConnected || OfflineMode.Value || projectId.IsNullOrEmpty()) return Task.CompletedTask;

        _currentProject = projectId;
        TenantSignalR.SubscribeTo(projectId);

        return Task.CompletedTask;
    }

    public async Task ReconnectFrom(ulong fromId)
    {
        await Reset();
        try
        {
            // The flag is set after Reset, so hub events arriving during Startup wait until
            // LoadEventsFrom has dispatched the history. Overlaps are skipped by
            // ProcessedEventIds. A failed load still clears the flag before the exception
            // propagates.
            _pauseReceivingEvents = true;
            await Startup();
            await LoadProject(_currentProject);
            await LoadEventsFrom(_currentProject, fromId);
        }
        finally
        {
            _pauseReceivingEvents = false;
        }
    }

    public async Task PullFromTo(ulong fromId, ulong toId)
    {
        _pauseReceivingEvents = true;
        try
        {
            await LoadEventsFromTo(_currentProject, fromId, toId);
        }
        finally
        {
            _pauseReceivingEvents = false;
        }
    }

    public void SendEvent(IEvent @event, Action<IEvent> onSuccess, Action onFailure)
    {
        // Offline, neither callback is ever invoked.
        if (OfflineMode.Value) return;
        
        var userId = AuthApi.GetUserId();
        if (string.IsNullOrEmpty(userId))
        {
            // Without a user id the failure callback runs at once, on the caller's stack.
            onFailure();
            return;
        }
        @event.User = userId;
        // The event is only queued here; the next update tick sends it.
        SendEvents.Add(new EventAndActions(@event, onSuccess, onFailure));
    }

    /// <summary>
    /// Polls with Task.Yield until one of the wrapped callbacks sets done. Offline it returns at
    /// once without calling either callback.
    /// </summary>
    public async Task SendEventAsync(IEvent @event, Action<IEvent> onSuccess, Action onFailure)
    {
        if (OfflineMode.Value) return;
        var done = false;
        SendEvent(@event, resultEvent =>
        {
            onSuccess?.Invoke(resultEvent);
            done = true;
        }, () =>
        {
            onFailure?.Invoke();
            done = true;
        });
        while (!done) await Task.Yield();
    }

    private IEnumerator SendEventRoutine(EventAndActions[] eventTuples)
    {
        // All queued events go in one JSON array, so one request covers a whole tick's worth of
        // sends.
        var events = Array.ConvertAll(eventTuples, tuple => tuple.Event);
        var eventsJson = JsonConvert.SerializeObject(events);
        var bytes = System.Text.Encoding.UTF8.GetBytes(eventsJson);
        using var unityWebRequest = new UnityWebRequest(API.AddEvents(TenantId.TenantId), "POST");
        unityWebRequest.uploadHandler = new UploadHandlerRaw(bytes);
        unityWebRequest.disposeUploadHandlerOnDispose = true;
        unityWebRequest.downloadHandler = new DownloadHandlerBuffer();
        unityWebRequest.disposeDownloadHandlerOnDispose = true;
        unityWebRequest.SetRequestHeader("Content-Type", "application/json");
        AuthApi.Authenticate(unityWebRequest);
        unityWebRequest.SendWebRequest();
        while (!unityWebRequest.isDone)
        {
            yield return null;
        }
        if (unityWebRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError($"{unityWebRequest.result}, {unityWebRequest.error}");
        }
        // Removed before the callbacks, so buffered received events can be dispatched on the next
        // tick.
        SendingEvents.Remove(eventTuples);
        if (unityWebRequest.result == UnityWebRequest.Result.Success)
        {
            var resultEventsJson = unityWebRequest.downloadHandler.text;
            if (!string.IsNullOrEmpty(resultEventsJson))
            {
                var resultEvents = JsonConvert.DeserializeObject<BaseEvent[]>(resultEventsJson);
                // Results are matched to requests by array index, so the server's reply order must
                // follow the request order. Callbacks run only for entries present in the reply.
                for (var arrayIndex = 0; resultEvents != null && arrayIndex < resultEvents.Length; arrayIndex++)
                {
                    var resultEvent = resultEvents[arrayIndex];
                    // Recording the server id lets the hub echo of this event be flagged IsLocal.
                    LocalEventIds.Add(resultEvent.Id);
                    if (IEventService.LogEvents.Value)
                    {
                        Debug.Log(resultEvent.GetDevLogFormattedString("Sent"));
                    }
                    eventTuples[arrayIndex].OnSuccess?.Invoke(resultEvent);
                }
            }
        }
        else
        {
            foreach (var tuple in eventTuples)
            {
                if (IEventService.LogEvents.Value)
                {
                    Debug.LogError(tuple.Event.GetDevLogFormattedString("Failed"));
                }
                tuple.OnFailure?.Invoke();
            }
        }
    }

    private void ProcessEventQueues()
    {
        // The whole queue becomes one batch. If not connected, every queued event fails at once.
        if (!((IEventService)this).IsPaused && !SendEvents.IsNullOrEmpty())
        {
            var eventTuples = SendEvents.ToArray();
            SendEvents.Clear();
            if (IsConnected)
            {
                SendingEvents.Add(eventTuples);
                Coroutines.StartCoroutine(SendEventRoutine(eventTuples));
            }
            else
            {
                for (var i = 0; i < eventTuples.Length; i++)
                {
                    eventTuples[i].OnFailure?.Invoke();
                }
            }
        }

        // Waiting for SendingEvents to empty keeps echoes from being dispatched before their ids
        // reach LocalEventIds. Example: an event sent here gets id 42 and the hub echoes 42 before
        // the POST returns; the echo stays buffered until the response adds 42, so it arrives with
        // IsLocal true.
        if (!((IEventService)this).IsPaused && !_pauseReceivingEvents && SendingEvents.Count == 0)
        {
            IEvent[] _receivedEvents;
            lock (ReceivedEventsLock)
            {
                _receivedEvents = ReceivedEvents.ToArray();
                ReceivedEvents.Clear();
            }
            ProcessEvents(_receivedEvents);
        }
    }

    private void ProcessEvents(IEvent[] events)
    {
        // Sorts the caller's array in place by ascending id, so ids 7, 5, 6 are dispatched as 5,
        // 6, 7.
        Array.Sort(events, (a, b) => a.Id.CompareTo(b.Id));
        
        for (int i = 0; i < events.Length; i++)
        {
            var @event = events[i];
            @event.IsLocal = LocalEventIds.Contains(@event.Id);
            ProcessEvent(@event);
        }
    }

    private void ProcessEvent(IEvent @event)
    {
        if (ProcessedEventIds.Contains(@event.Id)) return;
        if (IEventService.LogEvents.Value) Debug.Log(@event.GetDevLogFormattedString("Received"));
        // Events whose ObjectType is "events" are not recorded, so the same id can be dispatched
        // again.
        if (@event.ObjectType != "events") ProcessedEventIds.Add(@event.Id);
        OnEventReceived(@event);
    }
    
    private void ReceiveEvents(IEvent[] events)
    {
        lock (ReceivedEventsLock)
        {
            ReceivedEvents.AddRange(events);
        }
    }
    
    public async Task LoadEventsFrom(string projectId, ulong fromId)
    {
        if (OfflineMode.Value) return;
        // The request is disposed after the await completes.
        using var unityWebRequest = UnityWebRequest.Get(API.GetEventsFrom(TenantId.TenantId, projectId, fromId));
        await GetEventsFromRequest(unityWebRequest);
    }
    
    public async Task LoadEventsFromTo(string projectId, ulong fromId, ulong toId)
    {
        if (OfflineMode.Value) return;
        using var unityWebRequest = UnityWebRequest.Get(API.GetEventsFromTo(TenantId.TenantId, projectId, fromId, toId));
        await GetEventsFromRequest(unityWebRequest);
    }

    private async Task GetEventsFromRequest(UnityWebRequest unityWebRequest)
    {
        AuthApi.Authenticate(unityWebRequest);
        await unityWebRequest.SendWebRequest();
        if (unityWebRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.Log($"{unityWebRequest.result}, {unityWebRequest.error}, {unityWebRequest.downloadHandler.text}");
            // A failed request throws, so callers such as ReconnectFrom and PullFromTo get the
            // exception after their finally blocks run.
            throw new ApplicationException("Could not retrieve eventsource events");
        }
        GetEventsFromJson(unityWebRequest.downloadHandler.text);        
    }

    private void GetEventsFromJson(string eventsJson)
    {
        IEvent[] events;
        try
        {
            events = JsonConvert.DeserializeObject<BaseEvent[]>(eventsJson);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // A parse error is logged and rethrown as ApplicationException.
            throw new ApplicationException("Could not parse eventsource view json data");
        }
        if (events.IsNullOrEmpty()) return;
        // Loaded events skip the receive buffer and are dispatched at once, ignoring both pause
        // checks.
        ProcessEvents(events);
    }
}
