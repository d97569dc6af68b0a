/*
 * Keeps an in-memory list of AR views in step with an event-sourcing stream. Public methods such
 * as Create, Rename or Remove only build an event payload and send it. The list changes only in
 * the private handlers registered by the constructor, which find the view by the event's object
 * id, apply the payload, then raise a specific event followed by OnArViewsListModified.
 * Construction registers the handlers and replays stored events, and Dispose unregisters them and
 * empties the list.
 */
using System;
using System.Collections.Generic;

public class ProjectArViewDataController : IDisposable, IProjectArViewDataController
{
    public readonly IEventSourcingApi EventSourcingApi;

    public readonly IProjectGuidProvider ProjectGuid;

    IReadOnlyList<ArView> IProjectArViewDataController.ArViews => ArViews;

    private readonly List<ArView> ArViews = new List<ArView>();

    /// <summary>
    /// Every event starts with an empty handler, so the handlers below invoke them without a null
    /// check.
    /// </summary>
    public event Action<ArView> OnCreated = _ => { };
    public event Action<ArView> OnUpdated = _ => { };
    public event Action<ArView> OnRenamed = _ => { };
    public event Action<ArView> OnStatusSet = _ => { };
    public event Action<ArView> OnMessageSet = _ => { };
    public event Action<ArView> OnModelsSet = _ => { };
    public event Action<ArView> OnTimeInfoSet = _ => { };
    public event Action<ArView> OnDeprecated = _ => { };
    public event Action<ArView> OnRemoved = _ => { };
    public event Action OnArViewsListModified = () => { };

    public ProjectArViewDataController(IEventSourcingApi eventSourcingApi, IProjectGuidProvider projectGuid)
    {
        EventSourcingApi = eventSourcingApi;
        ProjectGuid = projectGuid;

        // Handlers are registered before the replay below, so replayed events reach them.
        EventSourcingApi.Callbacks.Add<ArViewCreateData>(OnCreateV2);
        EventSourcingApi.Callbacks.Add<ArViewUpdateData>(OnUpdate);
        EventSourcingApi.Callbacks.Add<ArViewRenameData>(OnRename);
        EventSourcingApi.Callbacks.Add<ArViewStatusData>(OnStatus);
        EventSourcingApi.Callbacks.Add<ArViewMessageData>(OnMessage);
        EventSourcingApi.Callbacks.Add<ArViewModelsData>(OnModels);
        EventSourcingApi.Callbacks.Add<ArViewTimeInfoData>(OnTime);
        EventSourcingApi.Callbacks.Add<ArViewDeprecateData>(OnDeprecate);
        EventSourcingApi.Callbacks.Add<ArViewRemoveData>(OnRemove);
        EventSourcingApi.Callbacks.Add<ArViewVisibilitySetsData>(OnVisibilitySetsUpdate);

        // Views are replayed before their visibility sets because OnVisibilitySetsUpdate drops
        // events for a guid not yet in the list.
        EventSourcingApi.PlayCurrentForObjectType("arview-v2");
        EventSourcingApi.PlayCurrentForObjectType("arview-v2-visibilitysets");
    }

    public void Dispose()
    {
        // After Dispose these payload types are no longer handled and the list is empty.
        EventSourcingApi.Callbacks.Remove<ArViewCreateData>();
        EventSourcingApi.Callbacks.Remove<ArViewUpdateData>();
        EventSourcingApi.Callbacks.Remove<ArViewRenameData>();
        EventSourcingApi.Callbacks.Remove<ArViewStatusData>();
        EventSourcingApi.Callbacks.Remove<ArViewMessageData>();
        EventSourcingApi.Callbacks.Remove<ArViewModelsData>();
        EventSourcingApi.Callbacks.Remove<ArViewTimeInfoData>();
        EventSourcingApi.Callbacks.Remove<ArViewDeprecateData>();
        EventSourcingApi.Callbacks.Remove<ArViewRemoveData>();
        EventSourcingApi.Callbacks.Remove<ArViewVisibilitySetsData>();

        ArViews.Clear();
    }

    public string Create(ArView arView)
    {
        // The new view's guid is made here and returned; the view joins ArViews only when
        // OnCreateV2 handles the event, not in this method.
        var guid = Guid.NewGuid().ToString();
        var createData = new ArViewCreateData(arView);
        EventSourcingApi.SendEvent(guid, createData);
        return guid;
    }

    private void OnCreateV2(IEvent<ArViewCreateData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var createData = iEvent.Data;
        // The event is captured into the payload before the view is built from it, so ArView is
        // constructed from a payload that already holds those details.
        createData.CaptureEventData(iEvent);

        var arView = new ArView(guid, ProjectGuid.Value, createData);
        // Create events are appended without a duplicate check.
        ArViews.Add(arView);

        OnCreated(arView);
        OnArViewsListModified();
    }

    public void Update(string guid, ArView arView)
    {
        // Two separate events are sent: one for the view's general data and one for its visibility
        // sets, handled by OnUpdate and OnVisibilitySetsUpdate.
        var updateData = new ArViewUpdateData(arView);
        EventSourcingApi.SendEvent(guid, updateData);
        var visibilitySetsData = new ArViewVisibilitySetsData(arView);
        EventSourcingApi.SendEvent(guid, visibilitySetsData);
    }

    private void OnUpdate(IEvent<ArViewUpdateData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var arView = ArViews.Find(x => x.guid == guid);

        // An event for a guid not in the list is ignored and raises nothing; each handler below
        // does the same.
        if (arView == null)
        {
            return;
        }

        var updateData = iEvent.Data;
        // The payload is applied onto the existing ArView instance rather than replacing it in the
        // list.
        updateData.CloneTo(arView);

        OnUpdated(arView);
        OnArViewsListModified();
    }

    private void OnVisibilitySetsUpdate(IEvent<ArViewVisibilitySetsData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var arView = ArViews.Find(x => x.guid == guid);

        if (arView == null)
        {
            return;
        }

        arView.VisibilitySets = iEvent.Data.visibilitySets;

        // Visibility changes reuse OnUpdated; there is no separate event for them.
        OnUpdated(arView);
        OnArViewsListModified();
    }

    public void Rename(string guid, string name)
    {
        var renameData = new ArViewRenameData(name);
        EventSourcingApi.SendEvent(guid, renameData);
    }

    private void OnRename(IEvent<ArViewRenameData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var arView = ArViews.Find(x => x.guid == guid);

        if (arView == null)
        {
            return;
        }

        var updateData = iEvent.Data;
        arView.name = updateData.name;

        OnRenamed(arView);
        OnArViewsListModified();
    }

    public void SetStatus(string guid, ArViewStatus status)
    {
        var createData = new ArViewStatusData(status);
        EventSourcingApi.SendEvent(guid, createData);
    }

    private void OnStatus(IEvent<ArViewStatusData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var arView = ArViews.Find(x => x.guid == guid);

        if (arView == null)
        {
            return;
        }

        var updateData = iEvent.Data;
        arView.status = updateData.status;

        OnStatusSet(arView);
        OnArViewsListModified();
    }

    public void SetMessage(string guid, NotificationStatus status, string message)
    {
        var createData = new ArViewMessageData(status, message);
        EventSourcingApi.SendEvent(guid, createData);
    }

    private void OnMessage(IEvent<ArViewMessageData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var arView = ArViews.Find(x => x.guid == guid);

        if (arView == null)
        {
            return;
        }

        var updateData = iEvent.Data;
        // A new ArViewMessage replaces the previous one each time.
        arView.statusMessage = new ArViewMessage(updateData.status, updateData.message);

        OnMessageSet(arView);
        OnArViewsListModified();
    }

    public void SetModels(string guid, List<ArModel> models)
    {
        var createData = new ArViewModelsData(models);
        EventSourcingApi.SendEvent(guid, createData);
    }

    private void OnModels(IEvent<ArViewModelsData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var arView = ArViews.Find(x => x.guid == guid);

        if (arView == null)
        {
            return;
        }

        var updateData = iEvent.Data;
        arView.publishedModels_v2 = updateData.models;

        OnModelsSet(arView);
        OnArViewsListModified();
    }

    public void SetTimeInfo(string guid, ArViewTimeInfo info)
    {
        // A null info sends nothing, so the view's time info stays unchanged.
        if (info == null)
        {
            return;
        }

        // Only the date range and the two storage keys are copied into the payload.
        var updateData = new ArViewTimeInfoData
        {
            DateRange = info.DateRange,
            BucketKey = info.BucketKey,
            ObjectKey = info.ObjectKey
        };

        EventSourcingApi.SendEvent(guid, updateData);
    }

    private void OnTime(IEvent<ArViewTimeInfoData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var arView = ArViews.Find(x => x.guid == guid);

        if (arView == null)
        {
            return;
        }

        // The payload object itself becomes the view's time info.
        arView.timeInfo = iEvent.Data;

        OnTimeInfoSet(arView);
        OnArViewsListModified();
    }

    public void Deprecate(string guid)
    {
        var updateData = new ArViewDeprecateData();
        EventSourcingApi.SendEvent(guid, updateData);
    }

    public void OnDeprecate(IEvent<ArViewDeprecateData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var arView = ArViews.Find(x => x.guid == guid);

        if (arView == null)
        {
            return;
        }

        // Deprecation only sets a flag; the view stays in ArViews.
        arView.deprecated = true;

        OnDeprecated(arView);
        OnArViewsListModified();
    }

    public void Remove(string guid)
    {
        var removeData = new ArViewRemoveData();
        EventSourcingApi.SendEvent(guid, removeData);
    }

    private void OnRemove(IEvent<ArViewRemoveData> iEvent)
    {
        var guid = iEvent.ObjectId;
        var arView = ArViews.Find(x => x.guid == guid);

        if (arView == null)
        {
            return;
        }

        // Removal is also only a flag, so readers of ArViews still see the view, with removed set
        // to true.
        arView.removed = true;

        OnRemoved(arView);
        OnArViewsListModified();
    }
}
