/*
 * Maintains an in-memory dictionary of sequences keyed by guid, driven by event sourcing. The
 * public methods never change the dictionary themselves: they send an event, and the handler
 * registered for that event type builds or changes the Sequence and raises notifications. The
 * constructor registers every handler and then plays the current events for the "sequence" object
 * type, so the dictionary is rebuilt from history; Dispose unregisters them. PendingNames tracks
 * names that have been requested but whose event has not yet been handled.
 */
using System;
using System.Collections.Generic;
using Quanovia.Runtime.Common;

public class SequencesDataController : ISequencesDataController, IDisposable {
    public readonly IProjectController ProjectController;
    public readonly IEventSourcingApi EventSourcingApi;

    private readonly EventfulDictionary<string, Sequence> Sequences = new EventfulDictionary<string, Sequence>();

    IEventfulDictionary<string, Sequence> ISequencesDataController.Sequences => Sequences;

    /// <summary>
    /// Raised after any keyframe is added or removed on a sequence. The empty default lets handlers
    /// invoke it without a null check.
    /// </summary>
    public event Action<Sequence> OnKeyframesChanged = _ => { };
    /// <summary>
    /// A name is added when a create, rename or clone is requested, and removed when the matching
    /// event is handled.
    /// </summary>
    public HashSet<string> PendingNames { get; } = new HashSet<string>();

    public SequencesDataController (IProjectController projectController, IEventSourcingApi eventSourcingApi) {
        ProjectController = projectController;
        EventSourcingApi = eventSourcingApi;
        EventSourcingApi.Callbacks.Add<SequenceCreateData>(OnCreate);
        EventSourcingApi.Callbacks.Add<SequenceCloneData>(OnClone);
        EventSourcingApi.Callbacks.Add<SequenceRenameData>(OnRename);
        EventSourcingApi.Callbacks.Add<SequenceRemoveData>(OnRemove);
        EventSourcingApi.Callbacks.Add<SequenceTransformData>(OnTransform);
        EventSourcingApi.Callbacks.Add<SequenceTransformRemoveData>(OnTransformRemove);
        EventSourcingApi.Callbacks.Add<SequenceProjectTimeData>(OnProjectTime);
        EventSourcingApi.Callbacks.Add<SequenceProjectTimeRemoveData>(OnProjectTimeRemove);
        // Handlers must be registered before this call, or the events played here would not
        // rebuild the dictionary.
        EventSourcingApi.PlayCurrentForObjectType("sequence");
    }

    public void Dispose () {
        EventSourcingApi.Callbacks.Remove<SequenceCreateData>();
        EventSourcingApi.Callbacks.Remove<SequenceCloneData>();
        EventSourcingApi.Callbacks.Remove<SequenceRenameData>();
        EventSourcingApi.Callbacks.Remove<SequenceRemoveData>();
        EventSourcingApi.Callbacks.Remove<SequenceTransformData>();
        EventSourcingApi.Callbacks.Remove<SequenceTransformRemoveData>();
        EventSourcingApi.Callbacks.Remove<SequenceProjectTimeData>();
        EventSourcingApi.Callbacks.Remove<SequenceProjectTimeRemoveData>();
    }

    /// <summary>
    /// A fresh guid is generated here, but the sequence appears in the dictionary only once
    /// OnCreate handles the event.
    /// </summary>
    public void Create (string name) {
        PendingNames.Add(name);
        string guid = Guid.NewGuid().ToString();
        var data = new SequenceCreateData(name);
        EventSourcingApi.SendEvent(guid, data);
    }

    /// <summary>
    /// Creator and creation time come from the event, not from the local clock, so replayed events
    /// keep their original values.
    /// </summary>
    private void OnCreate (IEvent<SequenceCreateData> iEvent) {
        string guid = iEvent.ObjectId;
        var data = iEvent.Data;

        var sequence = new Sequence {
            guid = guid,
            creatorId = iEvent.User,
            creationTimestamp = iEvent.Timestamp,
            name = data.name,
        };

        PendingNames.Remove(data.name);

        Sequences.Add(guid, sequence);
    }

    /// <summary>
    /// The name is added to PendingNames before the guid is checked; an unknown guid sends no
    /// event.
    /// </summary>
    public void Rename (string guid, string name) {
        PendingNames.Add(name);
        bool exists = Sequences.TryGetValue(guid, out Sequence sequence);
        if (exists) {
            var data = new SequenceRenameData(name);
            EventSourcingApi.SendEvent(guid, data);
        }
    }

    private void OnRename (IEvent<SequenceRenameData> iEvent) {
        string guid = iEvent.ObjectId;

        PendingNames.Remove(iEvent.Data.name);
        bool existed = Sequences.TryGetValue(guid, out Sequence sequence);
        if (existed) {
            var data = iEvent.Data;
            sequence.name = data.name;
            // Renaming changes the stored object in place, so the dictionary has no add or remove
            // to report, and listeners are notified explicitly.
            Sequences.InvokeCollectionModified();
        }
    }

    public void Remove (string guid) {
        bool exists = Sequences.TryGetValue(guid, out Sequence sequence);
        if (exists) {
            var data = new SequenceRemoveData();
            EventSourcingApi.SendEvent(guid, data);
        }
    }

    private void OnRemove (IEvent<SequenceRemoveData> iEvent) {
        string guid = iEvent.ObjectId;
        // Listeners on the dictionary's removal event, such as SequenceSelectionController, react
        // to this.
        Sequences.Remove(guid);
    }

    /// <summary>
    /// Only the source guid travels in the event; the keyframe lists are built from the source's
    /// state when OnClone handles it.
    /// </summary>
    public void Clone (string sourceGuid, string name) {
        PendingNames.Add(name);
        string guid = Guid.NewGuid().ToString();
        var data = new SequenceCloneData(name, sourceGuid);
        EventSourcingApi.SendEvent(guid, data);
    }

    private void OnClone (IEvent<SequenceCloneData> iEvent) {
        var data = iEvent.Data;
        PendingNames.Remove(data.name);

        // If the source has been removed by the time this event is handled, no clone is created,
        // although its pending name has already been cleared.
        if (!Sequences.TryGetValue(data.sourceGuid, out Sequence source))
            return;

        string guid = iEvent.ObjectId;

        // The three keyframe lists are constructed from the source's lists. Icon,
        // exportTimelineEnabled and cameraTrackEnabled are not taken from the source and keep
        // their defaults.
        var sequence = new Sequence {
            guid = guid,
            creatorId = iEvent.User,
            creationTimestamp = iEvent.Timestamp,
            name = data.name,
            Positions = new KeyFrameList<PositionKeyFrame>(source.Positions),
            Rotations = new KeyFrameList<RotationKeyFrame>(source.Rotations),
            ProjectTimes = new KeyFrameList<ProjectTimeKeyFrame>(source.ProjectTimes),
        };

        Sequences.Add(guid, sequence);
    }

    /// <summary>
    /// Position and rotation travel together in one event for the given time; nothing is sent for
    /// an unknown guid.
    /// </summary>
    public void Transform (string guid, DateTime dateTime, VbTransform transform) {
        bool existed = Sequences.TryGetValue(guid, out Sequence sequence);
        if (existed) {
            var data = new SequenceTransformData(dateTime, transform);
            EventSourcingApi.SendEvent(guid, data);
        }
    }

    private void OnTransform (IEvent<SequenceTransformData> iEvent) {
        string guid = iEvent.ObjectId;
        bool existed = Sequences.TryGetValue(guid, out Sequence sequence);
        if (existed) {
            var data = iEvent.Data;
            var dateTime = data.DateTime;
            var transform = data.Transform;
            // Position and rotation keyframes are added in pairs at the same time, which lets
            // OnTransformRemove delete both by that one time.
            sequence.Positions.Add(true, new PositionKeyFrame(dateTime, transform.Position));
            sequence.Rotations.Add(true, new RotationKeyFrame(dateTime, transform.Rotation));
            OnKeyframesChanged(sequence);
        }
    }

    public void RemoveTransform (string guid, DateTime dateTime) {
        bool existed = Sequences.TryGetValue(guid, out Sequence sequence);
        if (existed) {
            var data = new SequenceTransformRemoveData(dateTime);
            EventSourcingApi.SendEvent(guid, data);
        }
    }

    private void OnTransformRemove (IEvent<SequenceTransformRemoveData> iEvent) {
        string guid = iEvent.ObjectId;
        bool existed = Sequences.TryGetValue(guid, out Sequence sequence);
        if (existed) {
            var data = iEvent.Data;
            var dateTime = data.DateTime;
            sequence.Positions.Remove(dateTime);
            sequence.Rotations.Remove(dateTime);
            OnKeyframesChanged(sequence);
        }
    }

    public void ProjectTime (string guid, DateTime dateTime, DateTime projectTime) {
        bool existed = Sequences.TryGetValue(guid, out Sequence sequence);
        if (existed) {
            var data = new SequenceProjectTimeData(dateTime, projectTime);
            EventSourcingApi.SendEvent(guid, data);
        }
    }

    /// <summary>
    /// Each project-time keyframe pairs a time on the sequence with a project time.
    /// </summary>
    private void OnProjectTime (IEvent<SequenceProjectTimeData> iEvent) {
        string guid = iEvent.ObjectId;
        bool existed = Sequences.TryGetValue(guid, out Sequence sequence);
        if (existed) {
            var data = iEvent.Data;
            var keyFrame = new ProjectTimeKeyFrame(data.DateTime, data.ProjectTime);
            sequence.ProjectTimes.Add(true, keyFrame);
            OnKeyframesChanged(sequence);
        }
    }

    public void RemoveProjectTime (string guid, DateTime dateTime) {
        bool existed = Sequences.TryGetValue(guid, out Sequence sequence);
        if (existed) {
            var data = new SequenceProjectTimeRemoveData(dateTime);
            EventSourcingApi.SendEvent(guid, data);
        }
    }

    private void OnProjectTimeRemove (IEvent<SequenceProjectTimeRemoveData> iEvent) {
        string guid = iEvent.ObjectId;
        bool existed = Sequences.TryGetValue(guid, out Sequence sequence);
        if (existed) {
            var data = iEvent.Data;
            sequence.ProjectTimes.Remove(data.DateTime);
            OnKeyframesChanged(sequence);
        }
    }
}
