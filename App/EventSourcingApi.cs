/*
 * Fronts an event service and a view service. Live events from the event service are parsed,
 * filtered by the current project and dispatched to the registered callbacks, and are then stored
 * and re-raised through OnEventReceived. Sends go to the event service, and the generic overloads
 * first build the event from data for the current project. The view service's current events can
 * be replayed by object type through the same filter and callbacks, or copied into another project
 * by resending them. Exceptions thrown by callbacks go to the supplied handler instead of
 * propagating.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

public class EventSourcingApi : IEventSourcingApi
{
	#region Events
	//Data Received
	public event Action<IEvent> OnEventReceived; //new event received

	private readonly Action<Exception> OnEventException;
	#endregion

	#region Properties
	public IEventService EventService { get; }
	public IViewService ViewService { get; }

	public IEventCallbacks Callbacks { get; } 
	#endregion

	#region Api
	private readonly IProjectGuidProvider ProjectGuid;
	/// <summary>
	/// This is null when no provider was given; HasCurrentProject is then false, so incoming events
	/// are not filtered by project.
	/// </summary>
	public string CurrentProjectId => ProjectGuid?.Value;
	private bool HasCurrentProject => !CurrentProjectId.IsNullOrEmpty();
	#endregion

	/// <summary>
	/// Holds only live events that passed TryHandleEvent; replayed events are not added.
	/// </summary>
	private readonly List<IEvent> ReceivedEvents = new List<IEvent>();
	public EventSourcingApi(IEventService eventService, IViewService viewService, IEventCallbacks callbacks, Action<Exception> onEventException, IProjectGuidProvider projectGuid)
	{
		this.EventService = eventService;
		this.ViewService = viewService;

		this.Callbacks = callbacks;
		this.OnEventException = onEventException;

		this.ProjectGuid = projectGuid;

		EventService.OnEventReceived += HandleReceivedEvent;
	}

	#region Callable
	public async Task Startup()
	{
		await EventService.Startup();
		await ViewService.Startup();
	}
	public async Task Reset()
	{
		await EventService.Reset();
		EventService.ClearProject();
		await ViewService.Reset();
	}
	public async Task Reconnect()
	{
		// Resumes the event stream from the id of the most recent event the view service holds.
		await EventService.ReconnectFrom(ViewService.MostRecentEventId);
	}
	public async Task PullFromTo(ulong fromId, ulong toId)
	{
		await EventService.PullFromTo(fromId, toId);
	}
	public async Task LoadProject(string projectId)
	{
		await EventService.LoadProject(projectId);
		await ViewService.LoadProject(projectId);
	}

	public void SendEvent(IEvent @event, Action<IEvent> onSuccess, Action onFailure)
	{
		EventService.SendEvent(@event, onSuccess, onFailure);
	}
	public async Task SendEventAsync(IEvent @event, Action<IEvent> onSuccess, Action onFailure)
	{
		await EventService.SendEventAsync(@event, onSuccess, onFailure);
	}

	public void SendEvent<TData>(string objectId, TData data, Action<IEvent> onSuccess, Action onFailure) where TData : class, IEventData
    {
		if (this.TryPrepareEvent(objectId, data, out var @event))
        {
			EventService.SendEvent(@event, onSuccess, onFailure);
			return;
        }
		// A rejected event never reaches the event service, and the caller learns of the rejection
		// only through onFailure.
		onFailure?.Invoke();
	}
	public async Task SendEventAsync<TData>(string objectId, TData data, Action<IEvent> onSuccess, Action onFailure) where TData : class, IEventData
	{

		if (this.TryPrepareEvent(objectId, data, out var @event))
		{
			await EventService.SendEventAsync(@event, onSuccess, onFailure);
			return;
		}
		onFailure?.Invoke();
	}
	public bool TryPrepareEvent<TData>(string objectId, TData data, out IEvent @event) where TData : class, IEventData
    {
		if (!FeatureEnforcerCommon.EnforceSend(data) || string.IsNullOrEmpty(objectId))
		{
			@event = null;
			return false;
		}
		// The project id is read from CurrentProjectId at call time, so it can be null when no
		// provider was given.
		@event = data.BuildEvent(CurrentProjectId, objectId);
		return true;
	}
	private void HandleReceivedEvent(IEvent eventToReceive)
	{
		if (!TryHandleEvent(eventToReceive))
		{
			return;
		}

		// The event is recorded and re-raised only after the callbacks have run, so
		// OnEventReceived subscribers see their effects.
		ReceivedEvents.Add(eventToReceive);
		OnEventReceived?.Invoke(eventToReceive);
	}
	#endregion

	#region Event Handling
	private bool TryHandleEvent(IEvent eventToReceive)
	{
		// With no current project every parsed event passes. Tooltips pass whatever project is
		// current, and so do the projects this program creates itself (the offline testing panel's,
		// made while another is open).
		bool shouldCallback = eventToReceive.TrySetTypeAndIdsFromKey()
					//Tooltips are project neutral, so they will always pass to callbacks
					&& (eventToReceive.ObjectType == "tooltip" || !HasCurrentProject || CurrentProjectId == eventToReceive.ProjectId
						|| eventToReceive.IsLocal && eventToReceive.ObjectType == ProjectEventData.Type);

		if (!shouldCallback)
		{
			return false;
		}
		try
		{
			// A throwing callback is reported, but the event still counts as handled and is
			// recorded.
			Callbacks.Invoke(eventToReceive);
		}
		catch (Exception e)
		{
			OnEventException?.Invoke(e);
		}

		return true;
	}
	#endregion

	#region Received Events
	/// <summary>
	/// Each call scans the whole list and returns a new list, skipping null entries.
	/// </summary>
	public List<IEvent> GetReceivedEventsForProject(string projectId)
	{
		var filteredEvents = new List<IEvent>();
		for (int i = 0; i < ReceivedEvents.Count; i++)
		{
			if (ReceivedEvents[i] != null
				&& ReceivedEvents[i].ProjectId == projectId)
			{
				filteredEvents.Add(ReceivedEvents[i]);
			}
		}
		return filteredEvents;
	}
	public List<IEvent> GetReceivedEventsForProjectObjectType(string projectId, string objectType)
	{
		var filteredEvents = new List<IEvent>();
		for (int i = 0; i < ReceivedEvents.Count; i++)
		{
			if (ReceivedEvents[i] != null
				&& ReceivedEvents[i].ProjectId == projectId
				&& ReceivedEvents[i].ObjectType == objectType)
			{
				filteredEvents.Add(ReceivedEvents[i]);
			}
		}
		return filteredEvents;
	}

	/// <summary>
	///		Clones the project with a given projectGuid into a project with the cloneProjectGuid
	///	</summary>
	/// <param name="cloneProjectGuid">The Destination project</param>
	public async Task<bool> CloneProjectEventsAsync(string projectGuid, string cloneProjectGuid)
    {
		int waitCount = 0;
		bool success = true;
		// The source is the view service's current events, not ReceivedEvents, and project-type
		// events are left out.
		var events = GetCurrentForProjectExcludingObjectType(projectGuid, "project");

		for (int i = 0; i < events.Count; i++)
        {
			var newEvent = new BaseEvent(events[i]);
			// Events whose project id cannot be set are skipped and do not affect the result.
			if (newEvent.TrySetProjectId(cloneProjectGuid))
			{
				waitCount++;
				newEvent.MuteSignalR = true;
				// Each send's success or failure callback lowers the counter, and any failure
				// makes the clone return false. For example, three sends with one failing take the
				// counter from 3 to 0, and the method returns false.
				SendEvent(newEvent, @event =>
				{
					waitCount--;
				}, () =>
				{
					waitCount--;
					success = false;
				});
			}
		}

		// Yields until every counted send has called back; with nothing to send, the method
		// returns true at once.
		while (waitCount > 0)
		{
			await Task.Yield();
		}

		return success;
	}

	public List<IEvent> GetCurrentForProjectExcludingObjectType(string projectId, string objectType)
    {
		var events = ViewService.GetCurrentEvents();
		var filteredEvents = new List<IEvent>();

		if (events.IsNullOrEmpty())
		{
			return filteredEvents;
		}
		for (int i = 0; i < events.Length; i++)
		{
			// TrySetTypeAndIdsFromKey fills ObjectType and ProjectId, so the comparisons after it
			// run only once it has succeeded.
			if (events[i] != null
				&& events[i].TrySetTypeAndIdsFromKey()
				&& events[i].ProjectId == projectId
				&& events[i].ObjectType != objectType)
			{
				filteredEvents.Add(events[i]);
			}
		}
		return filteredEvents;
	}
	public void PlayCurrentForObjectType(string objectType)
	{
		var events = ViewService.GetCurrentEvents();
		if (events.IsNullOrEmpty())
		{
			return;
		}

		for (int i = 0; i < events.Length; i++)
		{
			if (events[i] != null
				&& events[i].TrySetTypeAndIdsFromKey()
				&& events[i].ObjectType == objectType)
			{
				// Goes through TryHandleEvent, not HandleReceivedEvent, so the project filter
				// still applies, but replayed events are neither stored nor raised on
				// OnEventReceived.
				TryHandleEvent(events[i]);
			}
		} 
	}
	#endregion
}
