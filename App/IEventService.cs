/*
 * Contract for the event transport, whose default members keep a set of pause holders so that
 * several callers can pause independently.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

/// <summary>
///		The default Lorsania Event Service methods
/// </summary>
public interface IEventService
{
	public static IEventfulValue<bool> LogEvents;

	event EventReceivedDelegate OnEventReceived;

	bool IsConnected { get; }

	/// <summary>
	/// Stays paused while any holder remains; for example, Pause(a), Pause(b), UnPause(a) leaves it
	/// paused.
	/// </summary>
	public bool IsPaused => PauseSet.Count > 0;
	ISet<object> PauseSet { get; protected set; }

	public void Pause(object obj)
    {
		// Duplicate or missing holders only log a warning and do not throw.
		if (!PauseSet.Add(obj))
        {
			Log.Warning($"{obj} is already Paused");
        }
    }
	public void UnPause(object obj)
    {
		if (!PauseSet.Remove(obj))
        {
			Log.Warning($"{obj} is already UnPaused");
        }
	}

	Task Startup();
	Task Reset();

	void ClearProject();
	Task LoadProject(string projectId);

	Task ReconnectFrom(ulong fromId);

	void SendEvent(IEvent @event, Action<IEvent> onSuccess, Action onFailure);
	Task SendEventAsync(IEvent @event, Action<IEvent> onSuccess, Action onFailure);

	Task PullFromTo(ulong fromId, ulong toId);
}
