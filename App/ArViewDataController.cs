/*
 * Keeps an in-memory index of AR views per project, built from event-sourcing callbacks, and
 * re-raises each change as a C# event. Init registers one handler per AR-view event data type and
 * then replays the current "arview-v2" events, so existing views are rebuilt through the same
 * handlers as live ones. Detach unregisters the handlers, empties the index and drops the cached
 * API. Every handler except create looks the view up by project id and then by object guid, and
 * ignores events for unknown projects or views, so a view exists here only after its create event
 * has arrived.
 */
using System;
using System.Collections.Generic;


public class ArViewDataController : IArViewDataController
{
	public readonly IEventSourcingApiResolver EventSourcingApiResolver;
	private IEventSourcingApi _eventSourcingApi;
	/// <summary>
	/// Resolved on first access and cached; Detach clears the cache, so the next access resolves
	/// again.
	/// </summary>
	public IEventSourcingApi EventSourcingApi => _eventSourcingApi ?? (_eventSourcingApi = EventSourcingApiResolver.Resolve());

	IReadOnlyDictionary<string, List<ArView>> IArViewDataController.ArViews => ArViews;
	/// <summary>
	/// Keyed by project id. Each list holds views in creation order, and deprecated or removed
	/// views stay in it with a flag set rather than being taken out.
	/// </summary>
	private readonly Dictionary<string, List<ArView>> ArViews = new Dictionary<string, List<ArView>>();

	/// <summary>
	/// Each event starts with an empty delegate, so Invoke needs no null check even when nothing
	/// has subscribed.
	/// </summary>
	public event Action<string, ArView> OnCreated = delegate { };
	public event Action<string, ArView> OnUpdated = delegate { };
	public event Action<string, ArView> OnRenamed = delegate { };
	public event Action<string, ArView> OnStatusSet = delegate { };
	public event Action<string, ArView> OnMessageSet = delegate { };
	public event Action<string, ArView> OnModelsSet = delegate { };
	public event Action<string, ArView> OnTimeInfoSet = delegate { };
	public event Action<string, ArView> OnDeprecated = delegate { };
	public event Action<string, ArView> OnRemoved = delegate { };
	public ArViewDataController(IEventSourcingApiResolver eventSourcingApiResolver)
	{
		EventSourcingApiResolver = eventSourcingApiResolver;
	}

	public void Init()
	{
		EventSourcingApi.Callbacks.Add<ArViewCreateData>(OnCreate);
		EventSourcingApi.Callbacks.Add<ArViewUpdateData>(OnUpdate);
		EventSourcingApi.Callbacks.Add<ArViewRenameData>(OnRename);
		EventSourcingApi.Callbacks.Add<ArViewStatusData>(OnStatus);
		EventSourcingApi.Callbacks.Add<ArViewMessageData>(OnMessage);
		EventSourcingApi.Callbacks.Add<ArViewModelsData>(OnModels);
		EventSourcingApi.Callbacks.Add<ArViewTimeInfoData>(OnTime);
		EventSourcingApi.Callbacks.Add<ArViewDeprecateData>(OnDeprecate);
		EventSourcingApi.Callbacks.Add<ArViewRemoveData>(OnRemove);
		// Replay runs after registration so that the replayed create events reach OnCreate and
		// fill the index.
		EventSourcingApi.PlayCurrentForObjectType("arview-v2");
	}
	public void Detach()
	{
		EventSourcingApi.Callbacks.Remove<ArViewCreateData>();
		EventSourcingApi.Callbacks.Remove<ArViewUpdateData>();
		EventSourcingApi.Callbacks.Remove<ArViewRenameData>();
		EventSourcingApi.Callbacks.Remove<ArViewStatusData>();
		EventSourcingApi.Callbacks.Remove<ArViewMessageData>();
		EventSourcingApi.Callbacks.Remove<ArViewModelsData>();
		EventSourcingApi.Callbacks.Remove<ArViewTimeInfoData>();
		EventSourcingApi.Callbacks.Remove<ArViewDeprecateData>();
		EventSourcingApi.Callbacks.Remove<ArViewRemoveData>();
		// Subscribers to the OnCreated through OnRemoved events are kept; only the index and the
		// callback registrations are dropped.
		ArViews.Clear();
		_eventSourcingApi = null;
	}

	private void OnCreate(IEvent<ArViewCreateData> iEvent)
	{
		var projId = iEvent.ProjectId;
		// Only a create makes a project's list; every other event type returns early when the
		// project has no list yet.
		if (!ArViews.TryGetValue(projId, out var list))
		{
			list = new List<ArView>();
			ArViews.Add(projId, list);
		}

		// There is no check for an existing guid, so a repeated create adds a second entry, and
		// later lookups with Find return the first match.
		var newArView = new ArView(iEvent.ObjectId, projId, iEvent.Data);
		list.Add(newArView);

		OnCreated.Invoke(projId, newArView);
	}
	private void OnUpdate(IEvent<ArViewUpdateData> iEvent)
	{
		var projId = iEvent.ProjectId;
		if (!ArViews.TryGetValue(projId, out var list))
		{
			return;
		}

		var key = iEvent.ObjectId;
		var arView = list.Find(x => x.guid == key);

		if (arView == null)
		{
			return;
		}


		// The update is applied to the existing instance through CloneTo rather than by replacing
		// the list entry, so the list keeps the same object.
		iEvent.Data.CloneTo(arView);
		OnUpdated.Invoke(projId, arView);
	}
	private void OnRename(IEvent<ArViewRenameData> iEvent)
	{
		var projId = iEvent.ProjectId;
		if (!ArViews.TryGetValue(projId, out var list))
		{
			return;
		}

		var key = iEvent.ObjectId;
		var arView = list.Find(x => x.guid == key);

		if (arView == null)
		{
			return;
		}

		arView.name = iEvent.Data.name;
		OnRenamed.Invoke(projId, arView);
	}
	private void OnStatus(IEvent<ArViewStatusData> iEvent)
	{
		var projId = iEvent.ProjectId;
		if (!ArViews.TryGetValue(projId, out var list))
		{
			return;
		}

		var key = iEvent.ObjectId;
		var arView = list.Find(x => x.guid == key);

		if (arView == null)
		{
			return;
		}

		arView.status = iEvent.Data.status;
		OnStatusSet.Invoke(projId, arView);
	}
	private void OnMessage(IEvent<ArViewMessageData> iEvent)
	{
		var projId = iEvent.ProjectId;
		if (!ArViews.TryGetValue(projId, out var list))
		{
			return;
		}

		var key = iEvent.ObjectId;
		var arView = list.Find(x => x.guid == key);

		if (arView == null)
		{
			return;
		}

		var data = iEvent.Data;
		// The status here is the message's own and is stored in a new ArViewMessage; arView.status
		// is left unchanged.
		arView.statusMessage = new ArViewMessage(data.status, data.message);
		OnMessageSet.Invoke(projId, arView);
	}
	private void OnModels(IEvent<ArViewModelsData> iEvent)
	{
		var projId = iEvent.ProjectId;
		if (!ArViews.TryGetValue(projId, out var list))
		{
			return;
		}

		var key = iEvent.ObjectId;
		var arView = list.Find(x => x.guid == key);

		if (arView == null)
		{
			return;
		}

		arView.publishedModels_v2 = iEvent.Data.models;
		OnModelsSet.Invoke(projId, arView);
	}
	private void OnTime(IEvent<ArViewTimeInfoData> iEvent)
	{
		var projId = iEvent.ProjectId;
		if (!ArViews.TryGetValue(projId, out var list))
		{
			return;
		}

		var key = iEvent.ObjectId;
		var arView = list.Find(x => x.guid == key);

		if (arView == null)
		{
			return;
		}

		// The event's data object itself becomes the view's time info.
		arView.timeInfo = iEvent.Data;
		OnTimeInfoSet.Invoke(projId, arView);
	}
	public void OnDeprecate(IEvent<ArViewDeprecateData> iEvent)
	{
		var projId = iEvent.ProjectId;
		if (!ArViews.TryGetValue(projId, out var list))
		{
			return;
		}

		var key = iEvent.ObjectId;
		var arView = list.Find(x => x.guid == key);

		if (arView == null)
		{
			return;
		}

		arView.deprecated = true;
		OnDeprecated.Invoke(projId, arView);
	}
	private void OnRemove(IEvent<ArViewRemoveData> iEvent)
	{
		var projId = iEvent.ProjectId;
		if (!ArViews.TryGetValue(projId, out var list))
		{
			return;
		}

		var key = iEvent.ObjectId;
		var arView = list.Find(x => x.guid == key);

		if (arView == null)
		{
			return;
		}

		// The view is flagged rather than deleted, so subscribers still receive it and it stays in
		// ArViews.
		arView.removed = true;
		OnRemoved.Invoke(projId, arView);
	}
}
