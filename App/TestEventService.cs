/*
 * Handles events in-process without a server. SendEvent stamps a UTC timestamp, fails when no user
 * id is available, and otherwise marks the event local and schedules its delivery after a yield.
 * Delivery assigns the next increasing id, runs the success callback, then raises OnEventReceived.
 * Connection and project methods complete at once and do nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public class TestEventService : IEventService
{
    public readonly IAuthenticationApi AuthApi;

    public TestEventService(IAuthenticationApi authApi)
    {
        AuthApi = authApi;
    }
    private ulong _receivedEvents;

    public event EventReceivedDelegate OnEventReceived;
    /// <summary>
    /// The getter advances the counter, so every read uses up an id: from 0, reads give 1, 2, 3.
    /// The setter only moves forward; setting 10 makes the next read 11, and a later set of 5 does
    /// nothing.
    /// </summary>
    public ulong NextEventId { get => ++_receivedEvents; set { if (value > _receivedEvents) { _receivedEvents = value; } } }
    public bool IsConnected => true;
    ISet<object> IEventService.PauseSet { get; set; }

    public void SendEvent(IEvent @event, Action<IEvent> onSuccess, Action onFailure)
    {
        // The "s" format gives a sortable timestamp without offset or fractional seconds.
        @event.Timestamp = DateTime.UtcNow.ToString("s");

        var userId = AuthApi.GetUserId();
        if (string.IsNullOrEmpty(userId))
        {
            if (IEventService.LogEvents.Value)
            {
                UnityEngine.Debug.LogError(@event.GetDevLogFormattedString("Failed"));
            }
            onFailure();
        }
        else
        {
            @event.User = userId;
            @event.IsLocal = true;
            if (IEventService.LogEvents.Value)
            {
                UnityEngine.Debug.Log(@event.GetDevLogFormattedString("Sent"));
            }
            ReceiveEventDelayed(@event, onSuccess);
        }
    }

    public Task SendEventAsync(IEvent @event, Action<IEvent> onSuccess, Action onFailure)
    {
        SendEvent(@event, onSuccess, onFailure);
        return Task.CompletedTask;
    }

    private async void ReceiveEventDelayed(IEvent @event, Action<IEvent> onSuccess)
    {
        // The yield lets SendEvent return before onSuccess and OnEventReceived run.
        await Task.Yield();
        ReceiveEvent(@event, onSuccess);
    }

    public void ReceiveEvent(IEvent @event, Action<IEvent> onSuccess)
    {
        @event.Id = NextEventId;

        // onSuccess runs before listeners are told and already sees the assigned id.
        onSuccess?.Invoke(@event);

        if (IEventService.LogEvents.Value)
        {
            UnityEngine.Debug.Log(@event.GetDevLogFormattedString("Received"));
        }

        OnEventReceived(@event);
    }

    public Task Startup() => Task.CompletedTask;

    public Task Reset() => Task.CompletedTask;

    public Task ReconnectFrom(ulong eventId) => Task.CompletedTask;
    public Task PullFromTo(ulong eventId, ulong toId) => Task.CompletedTask;
    public void ClearProject() { }

    public Task LoadProject(string projectId) => Task.CompletedTask;
}
