/*
 * Builds the in-memory path data from event-sourced path events. The constructor registers
 * handlers for create, property edit, shape edit, remove and transform events, then replays the
 * stored "path" events. The handlers update AllPaths and raise the matching C# events. The public
 * Create, EditProperties, EditShape, SetRemoved and SetTransform methods only send events, so
 * state changes only happen in the handlers. A removed path is moved to RemovedPaths, so a later
 * un-remove event restores the same object.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;
using Quanovia.Runtime.Common;


public class PathDataController : IPathDataController, IDisposable
{
	/// <summary>
	/// Fallback for create events whose colour is replaced by Safe.
	/// </summary>
	public static readonly VBColor32 DefaultColor = new VBColor32(0, 255, 255, 75);


	public readonly IProgrammeController ProgrammeController;
	public readonly IProgrammeDataController ProgrammeDataController;
	public readonly IEventSourcingApi EventSourcingApi;


	public Dictionary<string, PathData> AllPaths { get; } = new Dictionary<string, PathData>();

	// Paths taken out of AllPaths by a remove event, kept so they can be restored.
	private readonly Dictionary<string, PathData> RemovedPaths = new Dictionary<string, PathData>();

	public event Action<PathData> OnCreate = delegate { };
	public event Action<PathData> OnEditProperties = delegate { };
	public event Action<PathData> OnEditShape = delegate { };
	public event Action<PathData> OnRemove = delegate { };
	public event Action<PathData, bool> OnTransform = delegate { };



	public PathDataController(IEventSourcingApi eventSourcingApi, IProgrammeController programmeController, IProgrammeDataController programmeDataController)
	{
		EventSourcingApi = eventSourcingApi;
		ProgrammeController = programmeController;
		ProgrammeDataController = programmeDataController;

		// Handlers are registered before playback so that replayed events reach them.
		EventSourcingApi.Callbacks.Add<PathCreateData>(Create);
		EventSourcingApi.Callbacks.Add<PathEditData>(EditProperties);
		EventSourcingApi.Callbacks.Add<PathEditShapeData>(EditShape);
		EventSourcingApi.Callbacks.Add<PathRemoveData>(Remove);
		EventSourcingApi.Callbacks.Add<PathTransformData>(Transform);

		EventSourcingApi.PlayCurrentForObjectType("path");
	}


	public void Dispose()
	{
		AllPaths.Clear();
		RemovedPaths.Clear();
		EventSourcingApi.Callbacks.Remove<PathCreateData>();
		EventSourcingApi.Callbacks.Remove<PathEditData>();
		EventSourcingApi.Callbacks.Remove<PathEditShapeData>();
		EventSourcingApi.Callbacks.Remove<PathRemoveData>();
		EventSourcingApi.Callbacks.Remove<PathTransformData>();
	}



	public static float SafeWidth(float width)
	{
		// Any width with magnitude under 0.5 becomes 0.5. For example, 0.2 and -0.3 both give 0.5,
		// while -2 stays -2.
		return Mathf.Abs(width) < 0.5f ? 0.5f : width;
	}
	


	private void Create(IEvent<PathCreateData> iEvent)
	{
		var guid = iEvent.ObjectId;
		var data = iEvent.Data;

		data.Name = PathData.SafeName(data.Name);

		data.Color = data.Color.Safe(DefaultColor);

		data.Width = SafeWidth(data.Width);

		// New paths start with a speed limit of 0; only property edits change it.
		var path = new PathData(guid, data)
		{
			SpeedLimit = 0,
		};
		path.CalculateLength();
		// Add throws if a create event repeats an existing GUID.
		AllPaths.Add(guid, path);

		OnCreate?.Invoke(path);
	}

	private void EditProperties(IEvent<PathEditData> iEvent)
	{
		var guid = iEvent.ObjectId;
		
		// Edits for unknown or removed paths are dropped, because removed paths are no longer in
		// AllPaths.
		if (!AllPaths.TryGetValue(guid, out var path))
			return;

		var data = iEvent.Data;

		// Unlike Create, the colour goes through ClampMinAlpha rather than Safe, and the name is
		// not passed through SafeName.
		data.Color = ColourHelper.ClampMinAlpha(data.Color, 10);

		path.TaskIds = data.TaskIds;
		path.Name = data.Name;
		path.Color = data.Color;
		path.SpeedLimit = data.SpeedLimit;

		OnEditProperties?.Invoke(path);
	}

	private void EditShape(IEvent<PathEditShapeData> iEvent)
	{
		var guid = iEvent.ObjectId;

		if (!AllPaths.TryGetValue(guid, out var path))
			return;

		var data = iEvent.Data;

		path.VbTransform = data.Transform;
		path.Positions = data.Positions.ConvertAll(x => x.ToVector3());
		// The width is stored as sent, without SafeWidth.
		path.Width = data.Width;
		path.IsClosed = data.IsClosed;
		path.IsCurved = data.IsCurved;
		path.IsReversed = data.IsReversed;
		// Positions are cleaned before the length is recalculated from them.
		path.SanitizePositions();
		path.CalculateLength();

		OnEditShape?.Invoke(path);
	}

	private void Remove(IEvent<PathRemoveData> iEvent)
	{
		var guid = iEvent.ObjectId;

		var data = iEvent.Data;

		// An un-remove for a GUID not in RemovedPaths does nothing.
		if (!data.Removed)
		{
			// A path removed earlier is put back and announced again through OnCreate.
			if (RemovedPaths.TryGetValue(guid, out var removedPath))
			{
				RemovedPaths.Remove(guid);
				removedPath.Removed = false;
				AllPaths[guid] = removedPath;
				OnCreate?.Invoke(removedPath);
			}
			return;
		}

		// Removing an unknown or already-removed GUID does nothing.
		if (!AllPaths.TryGetValue(guid, out var path))
			return;

		path.Removed = data.Removed;
		AllPaths.Remove(guid);
		RemovedPaths[guid] = path;

		OnRemove?.Invoke(path);
	}

	private void Transform(IEvent<PathTransformData> iEvent)
	{
		var guid = iEvent.ObjectId;

		if (!AllPaths.TryGetValue(guid, out var path))
			return;

		var data = iEvent.Data;

		// The new transform is stored before listeners run, and the ignore flag is passed on to
		// them.
		path.VbTransform = data.Transform;

		OnTransform(path, data.ShouldIgnore(iEvent));
	}



	public string Create(PathData path)
	{
		// With fewer than two positions nothing is sent, and null is returned instead of a GUID.
		if (path.Positions.Count <= 1)
		{
			Debug.LogWarning("Not enough positions to create a path.");
			return null;
		}

		// This cleans the caller's PathData in place. That object itself is not stored; AllPaths
		// only changes when the create event reaches the handler.
		path.SanitizePositions();
		var guid = Guid.NewGuid().ToString();
		var data = new PathCreateData(
			PathData.SafeName(path.Name),
			path.Color,
			path.TaskIds,
			path.VbTransform,
			path.Positions.ConvertAll(x => x.ToVbVector3()),
			path.Width,
			path.IsClosed,
			path.IsReversed,
			path.IsCurved);

		// Create, EditProperties, EditShape and SetRemoved send no success or failure callbacks;
		// only SetTransform passes them through.
		EventSourcingApi.SendEvent(guid, data, null, null);
		return guid;
	}

	public void EditProperties(string guid, string name, VBColor32 color, float speed, HashSet<int> taskIds)
	{
		var data = new PathEditData(name, color, speed, taskIds);

		EventSourcingApi.SendEvent(guid, data, null, null);
	}

	public void EditShape(string guid, PathData path)
	{
		// The caller's path is cleaned in place before its positions are converted and sent.
		path.SanitizePositions();
		var data = new PathEditShapeData(
			path.VbTransform,
			path.Positions.ConvertAll(x => x.ToVbVector3()),
			path.Width,
			path.IsClosed,
			path.IsReversed,
			path.IsCurved);

		EventSourcingApi.SendEvent(guid, data, null, null);
	}

	public void SetRemoved(string guid, bool removed)
	{
		// Sending false brings back a path held in RemovedPaths, which is then raised again
		// through OnCreate.
		EventSourcingApi.SendEvent(guid, new PathRemoveData(removed), null, null);
	}

	public void SetTransform(string guid, VbTransform transform, Action<IEvent> onSuccess, Action onFailure)
	{
		var args = new PathTransformData(transform);
		EventSourcingApi.SendEvent(guid, args, onSuccess, onFailure);
	}
}
