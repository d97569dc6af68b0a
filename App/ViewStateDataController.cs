/*
 * Keeps the in-memory view-state collection in step with an event-sourcing store. The public
 * operations don't edit the collection themselves: they send create, visibility, screenshot,
 * rename or delete events, and the registered handlers apply those events to ViewStates as they
 * arrive. The constructor registers handlers and then replays the current view-state events, so
 * existing views are rebuilt; Dispose unregisters them.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;

public interface IViewStateDataController
{
	public EventfulDictionary<string, ViewState> ViewStates { get; }
	
	public event Action<ViewState, ViewStateScreenshotData> OnViewStateScreenshotData;
	public event Action<ViewState> OnViewStateDeleteData;
	
	public string CreateNewViewState(ViewStateCreateData createData, IEnumerable<ViewStateVisibilityData> viewStateVisibilityData);
	public void CreateNewViewStateScreenshot(string guid, ViewStateScreenshotData screenshotData);
	
	public void DeleteViewState(string viewStateGuid);
	public void RenameViewState(string viewStateGuid, string name);
}

public class ViewStateDataController : IViewStateDataController, IDisposable
{
	public event Action<ViewState, ViewStateScreenshotData> OnViewStateScreenshotData;
	public event Action<ViewState> OnViewStateDeleteData;

	public EventfulDictionary<string, ViewState> ViewStates { get; } = new();
	public readonly IEventSourcingApi EventSourcingApi;

	public ViewStateDataController(IEventSourcingApi eventSourcingApi)
	{
		EventSourcingApi = eventSourcingApi;
		
		// Registered before the replay below so that replayed events reach these handlers.
		EventSourcingApi.Callbacks.Add<ViewStateCreateData>(OnViewStateCreate);
		EventSourcingApi.Callbacks.Add<ViewStateDeleteData>(OnViewStateDeleted);
		EventSourcingApi.Callbacks.Add<ViewStateRenameData>(OnViewStateRenamed);
		EventSourcingApi.Callbacks.Add<ViewStateVisibilityData>(OnViewStateVisibility);
		EventSourcingApi.Callbacks.Add<ViewStateScreenshotData>(OnViewStateScreenshot);
		
		EventSourcingApi.PlayCurrentForObjectType(ViewStateEventData.Type);
	}

	public void Dispose()
	{
		EventSourcingApi.Callbacks.Remove<ViewStateCreateData>();
		EventSourcingApi.Callbacks.Remove<ViewStateDeleteData>();
		EventSourcingApi.Callbacks.Remove<ViewStateRenameData>();
		EventSourcingApi.Callbacks.Remove<ViewStateVisibilityData>();
		EventSourcingApi.Callbacks.Remove<ViewStateScreenshotData>();
	}
	
	/// <summary>
	/// A fresh GUID becomes the object id for all of the new view's events. The create event goes
	/// first because the visibility handler drops events for ids not yet in ViewStates.
	/// </summary>
	public string CreateNewViewState(ViewStateCreateData createData, IEnumerable<ViewStateVisibilityData> viewStateVisibilityDatas)
	{
		var guid = Guid.NewGuid().ToString();

		EventSourcingApi.SendEvent(guid, createData);

		// Send visibility data as separate events
		foreach (var data in viewStateVisibilityDatas)
		{
			EventSourcingApi.SendEvent(guid, data);
		}

		return guid;
	}

	public void CreateNewViewStateScreenshot(string guid, ViewStateScreenshotData screenshotData)
	{
		EventSourcingApi.SendEvent(guid, screenshotData);
	}

	private void OnViewStateCreate(IEvent<ViewStateCreateData> iEvent)
	{
		var data = iEvent.Data;
		// The event's object id becomes both the view's Guid and its dictionary key.
		ViewStates.Add(iEvent.ObjectId, new ViewState(
			iEvent.ObjectId,
			data.Name,
			data.DateTime,
			data.TaskReference,
			data.ProgrammeTimeReference,
			data.CameraTransform,
			data.OrthographicSize,
			data.IsOrthographic,
			data.IsOrbitMode,
			data.OrbitTarget,
			data.SectionToolTransform
		));
	}

	private void OnViewStateVisibility(IEvent<ViewStateVisibilityData> iEvent)
    {
	    // Visibility for an unknown view is ignored.
	    if (!ViewStates.TryGetValue(iEvent.ObjectId, out var viewState))
        {
	        return;
        }
        viewState.BimVisibility.Add(iEvent.Data);
    }
	
	private void OnViewStateScreenshot(IEvent<ViewStateScreenshotData> iEvent)
	{
		// A screenshot for an unknown view is dropped without raising the event.
		if (!ViewStates.TryGetValue(iEvent.ObjectId, out var viewState))
        {
	        return;
        }
		
		viewState.ScreenshotData = iEvent.Data;
		// Subscribers are told only after the screenshot is stored on the view.
		OnViewStateScreenshotData?.Invoke(viewState, iEvent.Data);
	}

	public void DeleteViewState(string viewStateGuid)
	{
		// The view stays in ViewStates until this delete event is handled.
		EventSourcingApi.SendEvent(viewStateGuid, new ViewStateDeleteData());
	}

	private void OnViewStateDeleted(IEvent<ViewStateDeleteData> iEvent)
	{
		if (!ViewStates.TryGetValue(iEvent.ObjectId, out var viewState)) return;

		// Removing by the view's Guid matches the key, because creation keys each view by the same
		// object id.
		ViewStates.Remove(viewState.Guid);
		ViewStates.InvokeCollectionModified();
		
		// Listeners get the removed view itself, so they can still read its data.
		OnViewStateDeleteData?.Invoke(viewState);
	}

	public void RenameViewState(string viewStateGuid, string name)
	{
		var renameData = new ViewStateRenameData(name);
		EventSourcingApi.SendEvent(viewStateGuid, renameData);
	}

	private void OnViewStateRenamed(IEvent<ViewStateRenameData> iEvent)
	{
		if (!ViewStates.TryGetValue(iEvent.ObjectId, out var viewState)) return;

		// The view is changed in place, so the collection-modified notice is raised here for
		// listeners.
		viewState.Name = iEvent.Data.Name;
		
		ViewStates.InvokeCollectionModified();
	}
}
