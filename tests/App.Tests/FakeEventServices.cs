/*
 * Stands in for the backend as an in-memory store. FakeEventService numbers each sent event,
 * stores it as JSON and echoes it to listeners. FakeViewService returns the same list as the
 * current view. Fakes constructed on one shared List continue a single numbering and see each
 * other's events. Listeners receive a fresh BaseEvent deserialized from the JSON, not the object
 * that was sent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

/// <summary>
/// Test helper playing the backend's event store: a sent event gets the next id, is stored as
/// JSON and comes back to every listener; PullFromTo replays a stored id range.
/// </summary>
class FakeEventService : IEventService
{
    public readonly List<string> Store;
    public event EventReceivedDelegate OnEventReceived;
    public bool IsConnected => true;
    ISet<object> IEventService.PauseSet { get; set; } = new HashSet<object>();

    public FakeEventService(List<string> store = null) => Store = store ?? new List<string>();

    public static IEvent Read(string json) => JsonConvert.DeserializeObject<BaseEvent>(json);

    public Task Startup() => Task.CompletedTask;
    public Task Reset() => Task.CompletedTask;
    public void ClearProject() { }
    public Task LoadProject(string projectId) => Task.CompletedTask;
    /// <summary>
    /// Replays every stored event with an id above fromId.
    /// </summary>
    public Task ReconnectFrom(ulong fromId) => PullFromTo(fromId, ulong.MaxValue);

    public void SendEvent(IEvent @event, Action<IEvent> onSuccess, Action onFailure)
    {
        // Ids are 1-based and consecutive, so Store[i] holds id i+1. With 2 events already stored,
        // the next one gets id 3.
        @event.Id = (ulong)Store.Count + 1;
        Store.Add(JsonConvert.SerializeObject(@event));
        // Listeners get the copy read back from the JSON before onSuccess runs. onFailure is never
        // called.
        OnEventReceived?.Invoke(Read(Store[^1]));
        onSuccess?.Invoke(@event);
    }

    public Task SendEventAsync(IEvent @event, Action<IEvent> onSuccess, Action onFailure)
    {
        SendEvent(@event, onSuccess, onFailure);
        return Task.CompletedTask;
    }

    public Task PullFromTo(ulong fromId, ulong toId)
    {
        foreach (var json in Store)
        {
            var @event = Read(json);
            // The lower bound is exclusive and the upper bound inclusive, so PullFromTo(0, 1)
            // yields only id 1. Every stored entry is deserialized to check its id.
            if (@event.Id > fromId && @event.Id <= toId)
                OnEventReceived?.Invoke(@event);
        }
        return Task.CompletedTask;
    }
}

/// <summary>
/// Test helper: the backend's current view, here every stored event.
/// </summary>
class FakeViewService : IViewService
{
    readonly List<string> Store;
    public FakeViewService(List<string> store = null) => Store = store ?? new List<string>();
    /// <summary>
    /// Equals the newest id only while the list was filled by FakeEventService's 1-based numbering.
    /// </summary>
    public ulong MostRecentEventId => (ulong)Store.Count;
    public Task Startup() => Task.CompletedTask;
    public Task Reset() => Task.CompletedTask;
    public Task LoadProject(string projectId) => Task.CompletedTask;
    public Task LoadObjectTypes(string[] objectTypes) => Task.CompletedTask;
    public Task LoadObjectTypesForTenant(int tenantId, string[] objectTypes) => Task.CompletedTask;
    public IEvent[] GetCurrentEvents() => Store.ConvertAll(FakeEventService.Read).ToArray();
}
