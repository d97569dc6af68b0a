/*
 * Contract for the event-sourcing client. It covers the lifecycle tasks (Startup, Reset,
 * Reconnect, LoadProject), sending events with success and failure callbacks, and queries over the
 * events already received for a project.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface IEventSourcingApi
{
	event Action<IEvent> OnEventReceived;

	IEventService EventService { get; }
	IViewService ViewService { get; }
	IEventCallbacks Callbacks { get; }
	string CurrentProjectId { get; }

	Task Startup();
	Task Reset();
	Task Reconnect();
	/// <summary>
	/// Takes a range of event ids, the same Id that each IEvent carries.
	/// </summary>
	Task PullFromTo(ulong fromId, ulong toId);
	Task LoadProject(string projectId);

	/// <summary>
	/// Each send comes in a plain and an awaitable form. The generic forms take an object id and
	/// typed data in place of a ready IEvent, and their callbacks are optional.
	/// </summary>
	void SendEvent(IEvent @event, Action<IEvent> onSuccess, Action onFailure);
	Task SendEventAsync(IEvent @event, Action<IEvent> onSuccess, Action onFailure);
	void SendEvent<TData>(string objectId, TData data, Action<IEvent> onSuccess = null, Action onFailure = null) where TData : class, IEventData;
	Task SendEventAsync<TData>(string objectId, TData data, Action<IEvent> onSuccess = null, Action onFailure = null) where TData : class, IEventData;
	bool TryPrepareEvent<TData>(string objectId, TData data, out IEvent @event) where TData : class, IEventData;

	List<IEvent> GetReceivedEventsForProject(string projectId);
	List<IEvent> GetReceivedEventsForProjectObjectType(string projectId, string objectType);
	Task<bool> CloneProjectEventsAsync(string projectGuid, string cloneProjectGuid);
	List<IEvent> GetCurrentForProjectExcludingObjectType(string projectId, string objectType);
	void PlayCurrentForObjectType(string objectType);
}
