/*
 * Contract for a SignalR event connection with async startup and reset, subscriptions by event
 * name, and batches of received events.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Debug = UnityEngine.Debug;

public interface IEventSignalR
{
    event Action<IEvent[]> ReceiveEvents;
    bool IsConnected { get; }
    Task Reset();
    Task Startup();
    void SubscribeTo(string eventName);
}
