/*
 * Keeps the in-memory annotation collection in step with an event-sourced log. The public methods
 * only build a payload and send it through the event API; the private handlers registered in the
 * constructor apply each event to Annotations when it comes back, so local state changes only when
 * an event is handled. The constructor replays the stored "annotation" events, which rebuilds the
 * collection through those same handlers. Task and programme removals from the programme
 * controller are turned into SetTasks events, so annotations drop task ids that no longer exist.
 * Dispose unhooks everything the constructor hooked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;
using Lorsania;
using UnityEngine;
using Quanovia.Runtime.Common;

public class AnnotationDataController : IAnnotationDataController, IDisposable
{
    public readonly IAnnotations Annotations;
    public readonly IEventSourcingApi EventSourcingApi;
    public readonly IProgrammeDataEventController ProgrammeDataEventController;

    public AnnotationDataController(IAnnotations annotations, IEventSourcingApi eventSourcingApi, IProgrammeDataEventController programmeDataEventController)
    {
        Annotations = annotations;
        EventSourcingApi = eventSourcingApi;
        ProgrammeDataEventController = programmeDataEventController;

        // Each of these subscriptions has a matching unsubscribe in Dispose; adding one here means
        // adding its removal there.
        ProgrammeDataEventController.OnProgrammeTaskRemoved += OnTaskRemoved;
        ProgrammeDataEventController.OnProgrammeRemoved += OnProgrammeRemoved;
        ProgrammeDataEventController.OnProgrammeCreated += OnProgrammeCreated;

        EventSourcingApi.Callbacks.Add<AnnotationCreateData>(OnCreate);
        EventSourcingApi.Callbacks.Add<AnnotationUpdateData>(OnUpdate);
        EventSourcingApi.Callbacks.Add<AnnotationSetTasksData>(OnSetTasks);
        EventSourcingApi.Callbacks.Add<AnnotationTransformData>(OnTransform);
        EventSourcingApi.Callbacks.Add<AnnotationRemoveData>(OnRemove);

        // This runs after all five callbacks are registered, so every replayed event has a handler
        // that can rebuild Annotations.
        EventSourcingApi.PlayCurrentForObjectType("annotation");
    }

    public void Dispose()
    {
        ProgrammeDataEventController.OnProgrammeTaskRemoved -= OnTaskRemoved;
        ProgrammeDataEventController.OnProgrammeRemoved -= OnProgrammeRemoved;
        ProgrammeDataEventController.OnProgrammeCreated -= OnProgrammeCreated;

        // Callbacks are removed by payload type, one for each type added in the constructor.
        EventSourcingApi.Callbacks.Remove<AnnotationCreateData>();
        EventSourcingApi.Callbacks.Remove<AnnotationUpdateData>();
        EventSourcingApi.Callbacks.Remove<AnnotationSetTasksData>();
        EventSourcingApi.Callbacks.Remove<AnnotationTransformData>();
        EventSourcingApi.Callbacks.Remove<AnnotationRemoveData>();
    }

    /// <summary>
    /// For each annotation that holds the removed task's id, this sends a SetTasks event carrying a
    /// copy of its ids without that one. For example, ids {3, 7} with task 7 removed sends {3}. The
    /// annotation's own set changes only when OnSetTasks handles the event.
    /// </summary>
    void OnTaskRemoved(ProgrammeTask task)
    {
        var id = task.UniqueId;
        foreach (var annotation in Annotations.Values)
        {
            // Remove the task from all annotations with this task id.
            var annotationTaskIds = annotation.taskIds;
            if (annotationTaskIds.Contains(id))
            {
                // A copy is edited so the annotation's live set is never changed directly; only
                // the event path updates it.
                var newTaskIds = new HashSet<int>(annotationTaskIds);
                newTaskIds.Remove(id);
                SetTasks(annotation.guid, newTaskIds, default, default);
            }
        }
    }

    /// <summary>
    /// A refresh does nothing. A real removal sends a null task list for every annotation, which
    /// OnSetTasks treats as clearing all task ids.
    /// </summary>
    void OnProgrammeRemoved(Programme programme, bool isProgrammeRefresh)
    {
        if (isProgrammeRefresh)
        {
            return;
        }

        // The keys are copied first, so the loop walks a fixed list while the events are sent.
        foreach (var guid in Annotations.Keys.ToArray())
        {
            // Remove all tasks from all annotations.
            SetTasks(guid, taskIds: null, default, default);
        }
    }

    void OnProgrammeCreated(Programme programme)
    {
    }

    /// <summary>
    /// The new guid is returned at once, before the event is confirmed. The annotation appears in
    /// Annotations only when OnCreate handles the event. A negative taskId creates it with no task.
    /// </summary>
    public string Create(int taskId, VbPosition position, Action<IEvent> onSuccess, Action onFailure)
    {
        var guid = Guid.NewGuid().ToString();
        var data = new AnnotationCreateData
        {
            title = "New Annotation",
            description = "",
            color = ColourHelper.EditColour.ToVBColor32(),
            fontSize = 12,
            taskId = taskId,
            vbPosition = position
        };

        EventSourcingApi.SendEvent(guid, data, onSuccess, onFailure);

        return guid;
    }

    /// <summary>
    /// Builds the annotation from the payload. The board offset always starts at (0, 10, 0), and
    /// the event timestamp becomes updatedDate.
    /// </summary>
    void OnCreate(IEvent<AnnotationCreateData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var data = iEvent.Data;

        var annotation = new AnnotationPC
        {
            guid = guid,
            title = data.title,
            description = data.description,
            color = data.color,
            fontSize = data.fontSize,
            anchorPos = data.vbPosition,
            boardOffset = new VbVector3(0, 10, 0),
            updatedDate = iEvent.Timestamp
        };

        // Zero is kept as a valid task id; -1 or any other negative value leaves taskIds empty.
        if (data.taskId >= 0)
        {
            annotation.taskIds.Add(data.taskId);
        }

        Annotations.Add(guid, annotation);
    }

    /// <summary>
    /// For an unknown guid this returns without sending anything and calls neither onSuccess nor
    /// onFailure.
    /// </summary>
    public void Update(string guid, string title, string description, VBColor32 color, float fontSize, bool isScreenspace, Action<IEvent> onSuccess, Action onFailure)
    {
        if (!Annotations.ContainsKey(guid))
        {
            return;
        }

        var data = new AnnotationUpdateData
        {
            title = title,
            description = description,
            color = color,
            fontSize = fontSize,
            isScreenspace = isScreenspace
        };

        EventSourcingApi.SendEvent(guid, data, onSuccess, onFailure);
    }

    /// <summary>
    /// Replaces only the text and style fields; tasks and position are left alone. It raises the
    /// per-annotation event first and then the collection event. Events for guids not in the
    /// collection are ignored.
    /// </summary>
    void OnUpdate(IEvent<AnnotationUpdateData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var data = iEvent.Data;
        if (Annotations.TryGetValue(guid, out var annotation))
        {
            annotation.title = data.title;
            annotation.description = data.description;
            annotation.color = data.color;
            annotation.fontSize = data.fontSize;
            annotation.isScreenspace = data.isScreenspace;

            annotation.updatedDate = iEvent.Timestamp;

            Annotations.InvokeOnUpdated(annotation);

            Annotations.InvokeCollectionModified();
        }
    }

    /// <summary>
    /// A null or empty taskIds is allowed and clears the annotation's tasks once the event is
    /// applied.
    /// </summary>
    public void SetTasks(string guid, HashSet<int> taskIds, Action<IEvent> onSuccess, Action onFailure)
    {
        if (!Annotations.ContainsKey(guid))
        {
            return;
        }

        var data = new AnnotationSetTasksData
        {
            taskIds = taskIds
        };

        EventSourcingApi.SendEvent(guid, data, onSuccess, onFailure);
    }

    void OnSetTasks(IEvent<AnnotationSetTasksData> iEvent)
    {
        var guid = iEvent.ObjectId;
        if (!Annotations.TryGetValue(guid, out var annotation))
        {
            return;
        }

        var data = iEvent.Data;

        // Clearing and then unioning replaces the contents in place, so the annotation keeps the
        // same HashSet instance.
        annotation.taskIds.Clear();

        if (!data.taskIds.IsNullOrEmpty())
        {
            annotation.taskIds.UnionWith(data.taskIds);
        }

        annotation.updatedDate = iEvent.Timestamp;

        Annotations.InvokeOnUpdated(annotation);

        Annotations.InvokeCollectionModified();
    }

    public void Transform(string guid, VbPosition anchorPos, VbVector3 boardOffset, Action<IEvent> onSuccess, Action onFailure)
    {
        if (!Annotations.TryGetValue(guid, out var _))
        {
            return;
        }

        var data = new AnnotationTransformData(anchorPos, boardOffset);

        EventSourcingApi.SendEvent(guid, data, onSuccess, onFailure);
    }

    /// <summary>
    /// Updates the anchor and offset and then notifies through TransformableUtils rather than
    /// through the collection's events.
    /// </summary>
    void OnTransform(IEvent<AnnotationTransformData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var data = iEvent.Data;
        if (Annotations.TryGetValue(guid, out var annotation))
        {
            annotation.anchorPos = data.vbPosition;
            annotation.boardOffset = data.boardOffset;

            annotation.updatedDate = iEvent.Timestamp;

            TransformableUtils.Transformed(annotation);
        }
    }

    /// <summary>
    /// Sends the removal with no callbacks, so the caller cannot learn whether it succeeded.
    /// </summary>
    public void Remove(string guid)
    {
        if (!Annotations.ContainsKey(guid))
        {
            return;
        }

        var data = new AnnotationRemoveData();

        EventSourcingApi.SendEvent(guid, data, null, null);
    }

    /// <summary>
    /// The entry is removed by guid from the event alone; no existence check is made here.
    /// </summary>
    void OnRemove(IEvent<AnnotationRemoveData> iEvent)
    {
        var guid = iEvent.ObjectId;
        Annotations.Remove(guid);
    }
}
