/*
 * Keeps the list of selection sets in step with an event-sourced store. Create, Rename and Remove
 * only send events, and the list changes solely in the matching callbacks, so local events and
 * replayed events take the same path. Callbacks are registered before the stored events for
 * "selectionSet" objects are replayed, which rebuilds the list at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quanovia.Runtime.Common;

public class SelectionSetDataController : ISelectionSetDataController, IDisposable
{
	public readonly IEventSourcingApi EventSourcingApi;

	public EventfulList<SelectionSet> SelectionSets { get; } = new EventfulList<SelectionSet>();

	public SelectionSetDataController(IEventSourcingApi eventSourcingApi)
	{
		EventSourcingApi = eventSourcingApi;
		
		EventSourcingApi.Callbacks.Add<SelectionSetCreateData>(OnCreate);
		EventSourcingApi.Callbacks.Add<SelectionSetRenameData>(OnRename);
		EventSourcingApi.Callbacks.Add<SelectionSetRemoveData>(OnRemove);
		
		// This must run after the callbacks are added, or the replayed events would not reach
		// OnCreate, OnRename and OnRemove.
		EventSourcingApi.PlayCurrentForObjectType("selectionSet");
	}

	public void Dispose()
	{
		EventSourcingApi.Callbacks.Remove<SelectionSetCreateData>();
		EventSourcingApi.Callbacks.Remove<SelectionSetRenameData>();
		EventSourcingApi.Callbacks.Remove<SelectionSetRemoveData>();
	}

	/// <summary>
	/// Nothing changes locally here; the set appears only when OnCreate handles the event.
	/// </summary>
	public void Create(string guid, Dictionary<string, List<int>> modelIds, string modelName, int entityCount)
	{
		var createData = new SelectionSetCreateData(modelIds, modelName, entityCount);
		EventSourcingApi.SendEvent(guid, createData);
	}

	private void OnCreate(IEvent<SelectionSetCreateData> iEvent)
	{
		var guid = iEvent.ObjectId;
		var createData = iEvent.Data;
		var selectionSet = new SelectionSet(guid, createData.modelIds, createData.label, createData.entityCount);
		SelectionSets.Add(selectionSet);
	}

	public void Rename(string guid, string label)
	{
		// A GUID that matches no known set sends no event.
		if (SelectionSets.ContainsWhere(ss => ss.Guid == guid))
		{
			var createData = new SelectionSetRenameData { label = label };
			EventSourcingApi.SendEvent(guid, createData);
		}
	}

	private void OnRename(IEvent<SelectionSetRenameData> iEvent)
	{
		var guid = iEvent.ObjectId;
		var renameData = iEvent.Data;
		var selectionSet = SelectionSets.FirstOrDefault(ss => ss.Guid == guid);
		if (selectionSet != null)
		{
			selectionSet.RenameSetLabel(renameData.label);
			// The set is changed in place rather than replaced, so the list raises its
			// modification notice explicitly.
			SelectionSets.InvokeCollectionModified();
		}
	}

	public void Remove(string guid)
	{
		if (SelectionSets.ContainsWhere(ss => ss.Guid == guid))
		{
			var removeData = new SelectionSetRemoveData();
			EventSourcingApi.SendEvent(guid, removeData);
		}
	}

	private void OnRemove(IEvent<SelectionSetRemoveData> iEvent)
	{
		var guid = iEvent.ObjectId;
		// Removes every set that has this GUID.
		SelectionSets.RemoveWhere(ss => ss.Guid == guid);
	}
}
