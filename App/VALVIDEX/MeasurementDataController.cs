/*
 * Holds the in-memory measurement records and translates between them and an event-sourcing API.
 * The public methods only build event payloads and send them; the create methods generate a new
 * GUID, use it as the object ID and return it. Records change only when the API calls back the
 * private handlers registered in the constructor, which update the dictionaries and raise the C#
 * events that MeasurementController listens to. The constructor registers the callbacks and then
 * asks the API to play the current events for object type "measurement". A removal moves a record
 * into a side dictionary so that a later un-remove can restore it.
 */
namespace VALVIDEX
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
using Quanovia.Runtime.Common;

	public class MeasurementDataController : IMeasurementDataController, IDisposable
	{
		/// <summary>
		/// Used by the create handlers through Safe as the fallback for a record's colour.
		/// </summary>
		public static readonly VBColor32 DefaultColor = new VBColor32(0, 0, 255, 75);
		
		/// <summary>
		/// Holds every live record. Distances and SurfaceAreas are per-type subsets with the same
		/// keys, and the handlers keep all three in step.
		/// </summary>
		public Dictionary<string, MeasurementData> AllMeasurements { get; } = new Dictionary<string, MeasurementData>();
		public Dictionary<string, DistanceMeasurementData> Distances { get; } = new Dictionary<string, DistanceMeasurementData>();
		public Dictionary<string, SurfaceAreaMeasurementData> SurfaceAreas { get; } = new Dictionary<string, SurfaceAreaMeasurementData>();
		// Measurements taken out by a remove event, kept so they can be restored.
		private readonly Dictionary<string, MeasurementData> RemovedMeasurements = new Dictionary<string, MeasurementData>();
		/// <summary>
		/// Each event starts with an empty handler, so it can be raised without a null check even
		/// when nothing is subscribed.
		/// </summary>
		public event Action<DistanceMeasurementData> OnCreateDistance = _ => { };
		public event Action<DistanceMeasurementData> OnEditDistance = _ => { };
		public event Action<SurfaceAreaMeasurementData> OnCreateSurfaceArea = _ => { };
		public event Action<SurfaceAreaMeasurementData> OnEditSurfaceArea = _ => { };
		public event Action<MeasurementData> OnEditProperties = _ => { };
		public event Action<MeasurementData> OnRemove = _ => { };
		public event Action<MeasurementData, bool> OnTransform = (measurement, ignore) => { };
		public readonly IEventSourcingApi EventSourcingApi;

		public MeasurementDataController(IEventSourcingApi eventSourcingApi)
		{
			EventSourcingApi = eventSourcingApi;
			EventSourcingApi.Callbacks.Add<MeasurementCreateDistanceData>(CreateDistance);
			EventSourcingApi.Callbacks.Add<MeasurementEditDistanceData>(EditDistance);
			EventSourcingApi.Callbacks.Add<MeasurementCreateSurfaceAreaData>(CreateSurfaceArea);
			EventSourcingApi.Callbacks.Add<MeasurementEditSurfaceAreaData>(EditSurfaceArea);
			EventSourcingApi.Callbacks.Add<MeasurementEditPropertiesData>(EditProperties);
			EventSourcingApi.Callbacks.Add<MeasurementRemoveData>(Remove);
			EventSourcingApi.Callbacks.Add<MeasurementTransformData>(Transform);
			
			// The callbacks must already be registered at this point so that the played events
			// reach the handlers.
			EventSourcingApi.PlayCurrentForObjectType("measurement");
		}
		
		public void Dispose()
		{
			EventSourcingApi.Callbacks.Remove<MeasurementCreateDistanceData>();
			EventSourcingApi.Callbacks.Remove<MeasurementEditDistanceData>();
			EventSourcingApi.Callbacks.Remove<MeasurementCreateSurfaceAreaData>();
			EventSourcingApi.Callbacks.Remove<MeasurementEditSurfaceAreaData>();
			EventSourcingApi.Callbacks.Remove<MeasurementEditPropertiesData>();
			EventSourcingApi.Callbacks.Remove<MeasurementRemoveData>();
			EventSourcingApi.Callbacks.Remove<MeasurementTransformData>();
		}

		/// <summary>
		/// Only sends the event. The record appears in AllMeasurements once the API calls the
		/// private CreateDistance back, with the returned GUID as the ObjectId.
		/// </summary>
		public string CreateDistance(string name, VBColor32 color, HashSet<int> taskIds, IShapeData data)
		{
			var createData = new MeasurementCreateDistanceData(name, color, taskIds, data.VbTransform, data.Positions);
			var eventId = Guid.NewGuid().ToString();
			EventSourcingApi.SendEvent(eventId, createData);
			return eventId;
		}

		public void EditDistance(string guid, IShapeData data)
		{
			var editData = new MeasurementEditDistanceData(data.VbTransform, data.Positions);
			EventSourcingApi.SendEvent(guid, editData);
		}
		
		public string CreateSurfaceArea(string name, VBColor32 color, HashSet<int> taskIds, IShapeData data)
		{
			var createData = new MeasurementCreateSurfaceAreaData(name, color, taskIds, data.VbTransform, data.Positions);
			var eventId = Guid.NewGuid().ToString();
			EventSourcingApi.SendEvent(eventId, createData);
			return eventId;
		}

		public void EditSurfaceArea(string guid, IShapeData data)
		{
			var editData = new MeasurementEditSurfaceAreaData(data.VbTransform, data.Positions);
			EventSourcingApi.SendEvent(guid, editData);
		}
		
		public void EditProperties(string guid, string name, VBColor32 color, HashSet<int> taskIds)
		{
			var editData = new MeasurementEditPropertiesData(name, color, taskIds);
			EventSourcingApi.SendEvent(guid, editData);
		}

		/// <summary>
		/// Passing false asks for a removed measurement to be restored; Remove handles both
		/// directions.
		/// </summary>
		public void SetRemoved(string guid, bool removed)
		{
			var editData = new MeasurementRemoveData(removed);
			EventSourcingApi.SendEvent(guid, editData);
		}

		/// <summary>
		/// The only sender here that passes success and failure callbacks, letting the caller learn
		/// the outcome of the transform event.
		/// </summary>
		public void SetTransform(string guid, VbTransform transform, Action<IEvent> onSuccess, Action onFailure)
		{
			var data = new MeasurementTransformData(transform);
			EventSourcingApi.SendEvent(guid, data, onSuccess, onFailure);
		}

		void CreateDistance(IEvent<MeasurementCreateDistanceData> iEvent)
		{
			var guid = iEvent.ObjectId;
			var data = iEvent.Data;
			var measurement = new DistanceMeasurementData(guid, data);
			measurement.Color = measurement.Color.Safe(DefaultColor);
			// Add throws on an ObjectId already present, so each GUID can be created only once
			// while it is live.
			AllMeasurements.Add(measurement.GUID, measurement);
			Distances.Add(measurement.GUID, measurement);
			OnCreateDistance(measurement);
		}
		
		void EditDistance(IEvent<MeasurementEditDistanceData> iEvent)
		{
			var guid = iEvent.ObjectId;
			// Edits for unknown GUIDs are ignored, and so are edits for removed ones, because
			// removed records are no longer in Distances.
			if (!Distances.TryGetValue(guid, out DistanceMeasurementData measurement))
				return;
			var data = iEvent.Data;
			measurement.VbTransform = data.Transform;
			measurement.Positions = data.Positions.ConvertAll(x => x.ToVector3());
			OnEditDistance(measurement);
		}
		
		void CreateSurfaceArea(IEvent<MeasurementCreateSurfaceAreaData> iEvent)
		{
			var guid = iEvent.ObjectId;
			var data = iEvent.Data;
			var measurement = new SurfaceAreaMeasurementData(guid, data);
			measurement.Color = measurement.Color.Safe(DefaultColor);
			AllMeasurements.Add(measurement.GUID, measurement);
			SurfaceAreas.Add(measurement.GUID, measurement);
			OnCreateSurfaceArea(measurement);
		}
		
		void EditSurfaceArea(IEvent<MeasurementEditSurfaceAreaData> iEvent)
		{
			var guid = iEvent.ObjectId;
			if (!SurfaceAreas.TryGetValue(guid, out SurfaceAreaMeasurementData measurement))
				return;
			var data = iEvent.Data;
			measurement.VbTransform = data.Transform;
			measurement.Positions = data.Positions.ConvertAll(x => x.ToVector3());
			OnEditSurfaceArea(measurement);
		}

		void EditProperties(IEvent<MeasurementEditPropertiesData> iEvent)
		{
			var guid = iEvent.ObjectId;
			if (!AllMeasurements.TryGetValue(guid, out var measurement))
				return;
			
			var data = iEvent.Data;
			data.Color = ColourHelper.ClampMinAlpha(data.Color, 10);
			measurement.Name = data.Name;
			measurement.Color = data.Color;
			measurement.TaskIds = data.TaskIds;
			OnEditProperties(measurement);
		}
		
		void Remove(IEvent<MeasurementRemoveData> iEvent)
		{
			var guid = iEvent.ObjectId;
			var data = iEvent.Data;
			// A measurement removed earlier is put back and announced again through its create event.
			if (!data.Removed)
			{
				// An un-remove puts the parked record back into AllMeasurements and its type
				// dictionary, then raises the matching create event so MeasurementController
				// builds a new object. An un-remove for a GUID that is not parked does nothing.
				if (RemovedMeasurements.Remove(guid, out var removed))
				{
					removed.Removed = false;
					AllMeasurements[guid] = removed;
					if (removed is DistanceMeasurementData distance)
					{
						Distances[guid] = distance;
						OnCreateDistance(distance);
					}
					else if (removed is SurfaceAreaMeasurementData surfaceArea)
					{
						SurfaceAreas[guid] = surfaceArea;
						OnCreateSurfaceArea(surfaceArea);
					}
				}
				return;
			}

			// Removing an unknown GUID is ignored. The record is taken out of all three live
			// dictionaries, where removing it from the one that never held it is a no-op, and is
			// then parked before listeners are told.
			if (!AllMeasurements.TryGetValue(guid, out var measurement))
				return;
			
			measurement.Removed = data.Removed;
			AllMeasurements.Remove(guid);
			Distances.Remove(guid);
			SurfaceAreas.Remove(guid);
			RemovedMeasurements[guid] = measurement;
			OnRemove(measurement);
		}

		/// <summary>
		/// Only the stored transform changes here. Whether listeners should act on it is decided by
		/// ShouldIgnore and passed along as the flag.
		/// </summary>
		void Transform(IEvent<MeasurementTransformData> iEvent)
		{
			var guid = iEvent.ObjectId;
			if (!AllMeasurements.TryGetValue(guid, out var measurement))
				return;
			
			var data = iEvent.Data;
			measurement.VbTransform = data.Transform;
			OnTransform(measurement, data.ShouldIgnore(iEvent));
		}
	}
}
