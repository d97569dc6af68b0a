/*
 * Keeps one in-memory programme in step with an event-sourced stream. The constructor registers a
 * handler for each programme, task, resource, assignment and keyframe data type; each handler
 * edits CurrentProgramme and raises the matching C# event. While a load is running, PostLoadEvents
 * is non-null and the gate method queues incoming events into it. When the subclass's
 * LoadProgramme calls onSuccess, the queued events are replayed, filtered by programme unique id.
 * Keyframe events that arrive before their task-resource assignment exists wait in
 * PendingKeyframeEvents until OnTaskAssignResources creates that assignment. Every keyframe event
 * that passes the gate is also kept per assignment GUID for ReplayKeyframeEvents.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TELSANIA;
using TELSANIA.Resources;

namespace VALVIDEX.Controller
{
    public abstract class ProgrammeDataEventController : IProgrammeDataEventController, IDisposable
    {
        /// <summary>
        /// Every event starts with a no-op handler that outside code cannot unsubscribe. This is
        /// why handlers below can call Invoke directly without a null check, even when nothing else
        /// has subscribed.
        /// </summary>
        public event Action<ProgrammeCreateData> OnProgrammeCreating = a => { };
        public event Action<Programme> OnProgrammeCreated = a => { };
        public event Action<Programme> OnProgrammePdsFieldsChanged = a => { };

        /// <summary>
        /// The bool is the isProgrammeRefresh flag passed to RemoveCurrentProgramme.
        /// OnProgrammeRemove in this class always passes false.
        /// </summary>
        public event Action<Programme, bool> OnProgrammeRemoved = (a, b) => { };

        public event Action<Programme> OnProgrammeExcludedResources = a => { };
        public event Action<Programme> OnProgrammeExcludedTasks = a => { };
        public event Action<ProgrammeResource> OnLocalResourceCreated = a => { };
        public event Action<ProgrammeResource> OnResourceCreated = a => { };
        public event Action<ProgrammeResource> OnResourceUpdated = a => { };
        public event Action<ProgrammeResource> OnResourceRemoved = a => { };
        public event Action<ProgrammeTask> OnProgrammeTaskCreated = a => { };
        public event Action<ProgrammeTask> OnProgrammeTaskEdited = a => { };
        public event Action<ProgrammeTask> OnProgrammeTaskRenamed = a => { };
        public event Action<ProgrammeTask> OnProgrammeTaskRemoved = a => { };
        public event Action<ProgrammeTask> OnProgrammeTaskLocked = a => { };

        /// <summary>
        /// Occurs when a task's assignments have been added, updated, or removed.
        /// </summary>
        public event Action<ProgrammeTask, HashSet<ResourceTaskAssignment>> OnTaskAssignedResources = (a, b) => { };

        /// <summary>
        /// Occurs after keyframes have been added to a resource task assignment.
        /// </summary>
        public event Action<ProgrammeTask, ResourceTaskAssignment> OnTaskResourceAssignedKeyFrames = (a, b) => { };

        /// <summary>
        /// Raised after the task's search-set BIM links have been replaced in its BimLinks
        /// collection; the manual-link event below follows the same pattern.
        /// </summary>
        public event Action<ProgrammeTask> OnTaskAssignSearchSetBimLinks = a => { };
        public event Action<ProgrammeTask> OnTaskAssignManualBimLinks = a => { };

        /// <summary>
        /// Occurs when a locally-sent other-task-editing event is received back from the queue so accessories can update to reflect the new state of the task.
        /// Subscribe to this event any time you are listening for a second event after sending an event that could cause changes to that second event's payload.
        /// Use <see cref="ProgrammeTask.Name"/>, <see cref="ProgrammeTask.AlsoKnownAs"/>, <see cref="ProgrammeTask.ScheduleType"/> and <see cref="ProgrammeTask.ParentTask"/> to determine what has changed since task editing events can edit multiple parts of a task simultaneously.
        /// </summary>
        public event Action<ProgrammeTask> OnTaskEditedLocally = a => { };

        /// <summary>
        /// Holds the callback registry used both to subscribe the handlers and to re-invoke stored
        /// or queued events during replay.
        /// </summary>
        public readonly IEventSourcingApi EventSourcingApi;

        /// <summary>
        /// Implementations must call onSuccess once loading finishes. Until then PostLoadEvents
        /// stays non-null, so every gated event is queued instead of applied.
        /// </summary>
        protected abstract void LoadProgramme(ProgrammeCreateData programmeCreateData, bool isProgrammeRefresh, Action onSuccess);
        /// <summary>
        /// Called by OnProgrammeRemove when any programme-remove event arrives while a load is
        /// still in progress.
        /// </summary>
        protected abstract void CancelLoad();

        /// <summary>
        /// Assigns CurrentProgramme directly, bypassing the protected setter and any load.
        /// PostLoadEvents is left untouched, so gated events still queue if a load is in progress.
        /// </summary>
        public static void SetTestProgramme(ProgrammeDataEventController controller, Programme programme)
        {
            controller.CurrentProgramme = programme;
        }

        public Programme CurrentProgramme { get; protected set; }

        /// <summary>
        /// Doubles as the loading flag: null means no load is running, and non-null means gated
        /// events are appended here for replay after the load.
        /// </summary>
        public List<IEvent> PostLoadEvents { get; private set; }
        /// <summary>
        /// Keyframe data whose target assignment did not yet exist when it arrived.
        /// OnTaskAssignResources applies matching entries and discards leftovers for the same task.
        /// </summary>
        protected List<ProgrammeTaskResourceData> PendingKeyframeEvents { get; } = new List<ProgrammeTaskResourceData>();

        /// <summary>
        /// Every keyframe event seen by OnKeyframeEvent, grouped by assignment GUID. ClearLists
        /// does not touch this map; entries leave it only through ReplayKeyframeEvents.
        /// </summary>
        private readonly Dictionary<string, List<IEvent>> AssignmentGuidToKeyframeEvents = new Dictionary<string, List<IEvent>>();

        /// <summary>
        /// Registers eighteen handlers, one per data type. Dispose removes exactly the same
        /// eighteen types.
        /// </summary>
        public ProgrammeDataEventController(IEventSourcingApi eventSourcingApi)
        {
            EventSourcingApi = eventSourcingApi;
            EventSourcingApi.Callbacks.Add<ProgrammeCreateData>(OnProgrammeCreate);
            EventSourcingApi.Callbacks.Add<ProgrammeRefreshData>(OnProgrammeRefresh);
            EventSourcingApi.Callbacks.Add<ProgrammeRemoveData>(OnProgrammeRemove);
            EventSourcingApi.Callbacks.Add<ProgrammeExcludeTasksData>(OnProgrammeExcludeTasks);
            EventSourcingApi.Callbacks.Add<ProgrammeExcludeResourcesData>(OnProgrammeExcludeResources);
            EventSourcingApi.Callbacks.Add<ProgrammeTaskCreateData>(OnProgrammeTaskCreate);
            EventSourcingApi.Callbacks.Add<ProgrammeTaskEditData>(OnProgrammeTaskEdit);
            EventSourcingApi.Callbacks.Add<ProgrammeTaskRenameData>(OnProgrammeTaskRename);
            EventSourcingApi.Callbacks.Add<ProgrammeTaskRemoveData>(OnProgrammeTaskRemove);
            EventSourcingApi.Callbacks.Add<ProgrammeTaskAssignResourcesData>(OnTaskAssignResources);
            EventSourcingApi.Callbacks.Add<ProgrammeTaskAssignSearchSetBimLinksData>(OnTaskAssignSearchSetBimLinksInternal);
            EventSourcingApi.Callbacks.Add<ProgrammeTaskAssignManualBimLinkData>(OnTaskAssignManualBimLinksInternal);
            EventSourcingApi.Callbacks.Add<ProgrammeResourceCreateData>(OnResourceCreate);
            EventSourcingApi.Callbacks.Add<ProgrammeResourceUpdateData>(OnResourceUpdate);
            EventSourcingApi.Callbacks.Add<ProgrammeResourceRemoveData>(OnResourceRemove);
            EventSourcingApi.Callbacks.Add<ProgrammeTaskResourceAssignKeyFramesData>(OnTaskResourceAssignKeyFrames);
            EventSourcingApi.Callbacks.Add<ProgrammeTaskResourceAssignKeyFrameSetBatchData>(OnTaskResourceAssignKeyFrameSetBatch);
            EventSourcingApi.Callbacks.Add<ProgrammeTaskResourceRemoveKeyFrameSetData>(OnTaskResourceRemoveKeyFrameSet);
        }

        /// <summary>
        /// Unregisters by data type only, mirroring the constructor list. A type added to the
        /// constructor must be added here too, or it stays registered after disposal.
        /// </summary>
        public virtual void Dispose()
        {
            EventSourcingApi.Callbacks.Remove<ProgrammeCreateData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeRefreshData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeRemoveData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeExcludeTasksData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeExcludeResourcesData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeTaskCreateData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeTaskEditData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeTaskRenameData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeTaskRemoveData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeTaskAssignResourcesData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeTaskAssignSearchSetBimLinksData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeTaskAssignManualBimLinkData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeResourceCreateData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeResourceUpdateData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeResourceRemoveData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeTaskResourceAssignKeyFramesData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeTaskResourceAssignKeyFrameSetBatchData>();
            EventSourcingApi.Callbacks.Remove<ProgrammeTaskResourceRemoveKeyFrameSetData>();
        }

        /// <summary>
        /// Subclasses cannot raise an event declared in this class, so these protected wrappers let
        /// LoadProgramme implementations raise the creating and created events.
        /// </summary>
        protected void InvokeOnProgrammeCreating(ProgrammeCreateData data)
        {
            OnProgrammeCreating?.Invoke(data);
        }

        protected void InvokeOnProgrammeCreated(Programme programme)
        {
            OnProgrammeCreated?.Invoke(programme);
        }

        /// <summary>
        /// Setting PostLoadEvents to null ends the loading state, so gated events go straight to
        /// their handlers afterwards.
        /// </summary>
        protected void ClearLists()
        {
            PostLoadEvents = null;
            PendingKeyframeEvents.Clear();
        }

        /// <summary>
        /// Starts the loading state before LoadProgramme runs, so events arriving during the load
        /// are queued. On success, only queued events whose ObjectId equals this create's UniqueId
        /// are replayed.
        /// </summary>
        private void OnProgrammeCreate(IEvent<ProgrammeCreateData> iEvent)
        {
            ClearLists();
            PostLoadEvents = new List<IEvent>();
            var createData = iEvent.Data;
            LoadProgramme(createData, false, () =>
            {
                var uniqueIds = ObjectPool.AcquireSet<string>();
                uniqueIds.Add(createData.UniqueId);
                // The queued list is captured before ClearLists nulls the field. Clearing first
                // also means replayed events pass through the gate instead of being appended to
                // the list being iterated.
                var postLoad = PostLoadEvents;
                ClearLists();
                PlayPostLoadActions(uniqueIds, postLoad);
                ObjectPool.Release(uniqueIds);
            });
        }

        /// <summary>
        /// Loads like a create, but on success rebuilds the set of programme ids to accept. The
        /// three programme-level handlers are swapped for tracking lambdas, the stored programme
        /// events are played, and the normal handlers are restored. Queued events are then replayed
        /// against the tracked ids. Example: if the replay yields create A and then refresh B, the
        /// set is {A, B}, and a later remove would empty it again.
        /// </summary>
        private void OnProgrammeRefresh(IEvent<ProgrammeRefreshData> iEvent)
        {
            ClearLists();
            PostLoadEvents = new List<IEvent>();
            var refreshData = iEvent.Data;
            LoadProgramme(refreshData, true, () =>
            {
                var uniqueIdSet = ObjectPool.AcquireSet<string>();
                // Ends the loading state before the programme events are played. Only a tracked
                // create below restarts queuing by giving PostLoadEvents a fresh list.
                ClearLists();
                EventSourcingApi.Callbacks.Remove<ProgrammeCreateData>();
                EventSourcingApi.Callbacks.Remove<ProgrammeRefreshData>();
                EventSourcingApi.Callbacks.Remove<ProgrammeRemoveData>();
                EventSourcingApi.Callbacks.Add<ProgrammeCreateData>(a =>
                {
                    // We reset this because we've canceled our programme refresh and
                    // are starting fetching the programme's document
                    uniqueIdSet.Clear();
                    ClearLists();
                    PostLoadEvents = new List<IEvent>();
                    var data = a.Data;
                    // When our programme create event is run, we do it with our ID being tracked
                    uniqueIdSet.Add(data.UniqueId);
                });
                EventSourcingApi.Callbacks.Add<ProgrammeRefreshData>(x =>
                {
                    // Refreshes also need tracking so we only see events with a combination of Ids that made their way into the new programme.
                    ProgrammeRefreshData data = x.Data;
                    uniqueIdSet.Add(data.UniqueId);
                });
                EventSourcingApi.Callbacks.Add<ProgrammeRemoveData>(y =>
                {
                    // If there is a removal event seen anywhere, it should clear all previously created or refreshed programmes that would have been running in parallel
                    uniqueIdSet.Clear();
                    ClearLists();
                });
                // Run our current programme refresh event, running anything that was subsequently tracked by the IDs
                EventSourcingApi.PlayCurrentForObjectType("programme");
                EventSourcingApi.Callbacks.Remove<ProgrammeCreateData>();
                EventSourcingApi.Callbacks.Remove<ProgrammeRefreshData>();
                EventSourcingApi.Callbacks.Remove<ProgrammeRemoveData>();
                EventSourcingApi.Callbacks.Add<ProgrammeCreateData>(OnProgrammeCreate);
                EventSourcingApi.Callbacks.Add<ProgrammeRefreshData>(OnProgrammeRefresh);
                EventSourcingApi.Callbacks.Add<ProgrammeRemoveData>(OnProgrammeRemove);
                // PostLoadEvents stays null when no create was seen during the replay, so an empty
                // list is used instead.
                var postLoad = PostLoadEvents ?? new List<IEvent>();
                ClearLists();
                PlayPostLoadActions(uniqueIdSet, postLoad);
                // Programme UniqueID has changed, update it
                CurrentProgramme.UniqueId = refreshData.UniqueId;
                // Safe to release here because the tracking lambdas that captured this set were
                // unregistered above.
                ObjectPool.Release(uniqueIdSet);
            });
        }

        /// <summary>
        /// Replays events in arrival order and skips any whose ObjectId is not in uniqueIds.
        /// UniqueId is set to each event's id first, so the gate's id comparison passes for every
        /// tracked id. An exception is logged and does not stop the remaining events.
        /// </summary>
        private void PlayPostLoadActions(HashSet<string> uniqueIds, List<IEvent> postLoadEvents)
        {
            for (var index = 0; index < postLoadEvents.Count; index++)
            {
                try
                {
                    IEvent iEvent = postLoadEvents[index];
                    if (uniqueIds.Contains(iEvent.ObjectId))
                    {
                        CurrentProgramme.UniqueId = iEvent.ObjectId;
                        EventSourcingApi.Callbacks.Invoke(iEvent);
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            }
        }

        /// <summary>
        /// During a load, a remove cancels it whatever its UniqueId. Otherwise it acts only when it
        /// names the current programme.
        /// </summary>
        private void OnProgrammeRemove(IEvent<ProgrammeRemoveData> iEvent)
        {
            var data = iEvent.Data;
            if (PostLoadEvents != null)
            {
                // Cancel a programme load-in
                CancelLoad();
                ClearLists();
                return;
            }
            if (CurrentProgramme?.UniqueId != data.UniqueId) return;
            ClearLists();
            RemoveCurrentProgramme(false);
        }
        /// <summary>
        /// The event is raised before CurrentProgramme is nulled so subscribers still receive the
        /// programme being removed.
        /// </summary>
        protected void RemoveCurrentProgramme(bool isProgrammeRefresh)
        {
            OnProgrammeRemoved?.Invoke(CurrentProgramme, isProgrammeRefresh);
            CurrentProgramme = null;
        }

        /// <summary>
        /// Returns true when the caller must stop. During a load the event is queued for replay.
        /// Otherwise, events whose ObjectId differs from the current programme's UniqueId are
        /// dropped, including when no programme is loaded.
        /// </summary>
        private bool IgnoreOrDelayUntilProgrammeHasLoaded(IEvent iEvent)
        {
            if (PostLoadEvents != null)
            {
                PostLoadEvents.Add(iEvent);
                return true;
            }
            return CurrentProgramme?.UniqueId != iEvent.ObjectId;
        }

        /// <summary>
        /// The create data object itself becomes the resource. It is added to Resources,
        /// CreatedResources and ResourceMap. A UniqueId already in the map only logs a warning, and
        /// the existing resource is kept.
        /// </summary>
        private void OnResourceCreate(IEvent<ProgrammeResourceCreateData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var data = iEvent.Data;

            if (CurrentProgramme.ResourceMap.TryGetValue(data.UniqueId, out ProgrammeResource existingResource))
            {
                Log.Warning($"Programme Already contains Resource for UniqueId {data.UniqueId}\nNew name {data.Name} for ResourceData {data.Guid}\nOld name {existingResource.Name} for ResourceData {existingResource.Guid}");
                return;
            }


            CurrentProgramme.Resources.Add(data);
            CurrentProgramme.CreatedResources.Add(data);
            CurrentProgramme.ResourceMap.Add(data.UniqueId, data);
            OnResourceCreated.Invoke(data);
        }

        private void OnResourceUpdate(IEvent<ProgrammeResourceUpdateData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var data = iEvent.Data;
            // Updates for a UniqueId not in ResourceMap are dropped silently. Otherwise the fields
            // are copied onto the existing object, so references held elsewhere see the change.
            if (!CurrentProgramme.ResourceMap.TryGetValue(data.UniqueId, out ProgrammeResource resource)) return;

            resource.Name = data.Name;
            resource.Guid = data.Guid;
            resource.Group = data.Group;
            resource.Discipline = data.Discipline;
            resource.Type = data.Type;
            resource.Dates = data.Dates;
            resource.Allocation = data.Allocation;
            resource.Plant = data.Plant;
            resource.Cost = data.Cost;
            resource.Production = data.Production;
            resource.Fuel = data.Fuel;
            resource.Layout = data.Layout;

            // update all it's assignments, because as instance counts may have changed
            foreach (var taskAssignment in resource.TaskAssignments)
            {
                taskAssignment.EnsureCorrectInstanceCount();
            }
            OnResourceUpdated.Invoke(resource);
        }

        /// <summary>
        /// Ignored unless IsRemoved is set and the id is known. CreatedResources is touched only
        /// when the resource began as create data.
        /// </summary>
        private void OnResourceRemove(IEvent<ProgrammeResourceRemoveData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var data = iEvent.Data;
            if (!data.IsRemoved || !CurrentProgramme.ResourceMap.TryGetValue(data.ResourceID, out ProgrammeResource resource)) return;

            resource.Remove();
            CurrentProgramme.Resources.Remove(resource);
            if (resource is ProgrammeResourceCreateData createData)
            {
                CurrentProgramme.CreatedResources.Remove(createData);
            }
            CurrentProgramme.ResourceMap.Remove(data.ResourceID);

            // Remove assignments from tasks so we aren't holding them when not necessary.
            foreach (var taskAssignment in resource.TaskAssignments)
            {
                taskAssignment.Task.ResourceAssignments.Remove(taskAssignment);
                OnTaskAssignedResources.Invoke(taskAssignment.Task, taskAssignment.Task.ResourceAssignments);
            }

            // Raised before TaskAssignments is cleared, so subscribers can still see which tasks
            // the resource was assigned to.
            OnResourceRemoved.Invoke(resource);
            resource.TaskAssignments.Clear();
        }

        /// <summary>
        /// Reconciles the task's assignments with the event's list by resource. Example: existing
        /// R1 and R2 with incoming R1 (amount 5) and R3 gives R1 updated to 5, R2 removed and R3
        /// added. Entries whose resource id is not in ResourceMap are dropped. An updated
        /// assignment keeps its own GUID; only Amount, GrowthType and WorkZoneGUID are copied from
        /// the incoming entry.
        /// </summary>
        private void OnTaskAssignResources(IEvent<ProgrammeTaskAssignResourcesData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var data = iEvent.Data;
            if (!CurrentProgramme.TaskMap.TryGetValue(data.TaskId, out ProgrammeTask task)) return;
            CurrentProgramme.ResourceTaskAssignments.SetDirty();


            var possibleAddedAssignments = new HashSet<ResourceTaskAssignment>();
            foreach (var assignment in data.Assignments)
            {
                if (CurrentProgramme.ResourceMap.TryGetValue(assignment.id, out ProgrammeResource resource)) possibleAddedAssignments.Add(new ResourceTaskAssignment(task, resource, assignment.guid) { Amount = assignment.amount, GrowthType = assignment.growthType, WorkZoneGUID = assignment.workZoneGUID });
            }

            // Iterates a copy because unmatched assignments are removed from
            // task.ResourceAssignments inside the loop.
            var assignmentsToRemove = new List<ResourceTaskAssignment>(task.ResourceAssignments);
            for (var index = 0; index < assignmentsToRemove.Count; index++)
            {
                ResourceTaskAssignment assignment = assignmentsToRemove[index];
                // Find an matching assignment resource and cause for updating, if we're not looking to remove it.
                var foundOnUpdate = false;
                foreach (ResourceTaskAssignment possibleAssignment in possibleAddedAssignments)
                {
                    if (possibleAssignment.Resource != assignment.Resource) continue;
                    assignment.Amount = possibleAssignment.Amount;
                    assignment.GrowthType = possibleAssignment.GrowthType;
                    assignment.WorkZoneGUID = possibleAssignment.WorkZoneGUID;
                    assignment.EnsureCorrectInstanceCount();
                    foundOnUpdate = true;
                    // The matched candidate is consumed so it is not added again as new. The
                    // immediate break avoids continuing to enumerate the set after modifying it.
                    possibleAddedAssignments.Remove(possibleAssignment);
                    break;
                }

                // Remove any assignments that have not been re-added
                if (!foundOnUpdate)
                {
                    assignment.Remove();
                    assignment.Resource.TaskAssignments.Remove(assignment);
                    task.ResourceAssignments.Remove(assignment);
                }
                // Raised for every previously assigned resource, whether it was updated or
                // removed.
                OnResourceUpdated.Invoke(assignment.Resource);
            }




            // Whatever remains in the candidate set is genuinely new. Each new assignment is
            // attached to both its resource and the task before parked keyframe data is applied to
            // it.
            var taskId = task.UniqueId;
            // Any additional resources that were added
            foreach (ResourceTaskAssignment assignment in possibleAddedAssignments)
            {
                assignment.Resource.TaskAssignments.Add(assignment);
                task.ResourceAssignments.Add(assignment);
                var id = assignment.Resource.UniqueId;
                for (var index = 0; index < PendingKeyframeEvents.Count; index++)
                {
                    ProgrammeTaskResourceData pendingKeyframeEvent = PendingKeyframeEvents[index];
                    // A parked entry applies only when task id, resource id and assignment GUID
                    // all match. Entries for a different GUID stay parked until the final sweep
                    // below.
                    if (pendingKeyframeEvent.TaskId != taskId || pendingKeyframeEvent.ResourceId != id || pendingKeyframeEvent.GUID != assignment.GUID) continue;
                    switch (PendingKeyframeEvents[index])
                    {
                        case ProgrammeTaskResourceAssignKeyFramesData assignKeyFramesData:
                            ApplyKeyframes(assignKeyFramesData.InstanceIndices, assignKeyFramesData.KeyFrameSets, task, assignment);
                            // Decrementing index after RemoveAt makes the loop revisit the same
                            // position, which now holds the next entry.
                            PendingKeyframeEvents.RemoveAt(index--);
                            continue;
                        case ProgrammeTaskResourceAssignKeyFrameSetBatchData batchData:
                            ApplyKeyframeSetBatch(batchData, task, assignment);
                            PendingKeyframeEvents.RemoveAt(index--);
                            continue;
                        case ProgrammeTaskResourceRemoveKeyFrameSetData removeKeyFrameSetData:
                            RemoveKeyframeSet(removeKeyFrameSetData, task, assignment);
                            PendingKeyframeEvents.RemoveAt(index--);
                            continue;
                    }
                }
                // Runs after parked keyframes are applied, so instance count correction sees the
                // instances those keyframes created.
                assignment.EnsureCorrectInstanceCount();
                assignment.Resource.Assigned(assignment);
                OnResourceUpdated.Invoke(assignment.Resource);

                //call events for keyframes after task resource has been assigned
                //makes sure instances are present before event is called
                if (data.ReplayKeyframeEvents)
                {
                    ReplayKeyframeEvents(assignment.GUID);
                }
            }

            // Check for any errant keyframe events we missed for unassigned resource updates and clean them up
            for (var index = 0; index < PendingKeyframeEvents.Count; index++)
            {
                if (PendingKeyframeEvents[index].TaskId != taskId) continue;
                PendingKeyframeEvents.RemoveAt(index--);
            }
            // Raised once at the end with the task's full, reconciled assignment set.
            OnTaskAssignedResources.Invoke(task, task.ResourceAssignments);
        }

        /// <summary>
        /// The event is recorded by OnKeyframeEvent either way. It is applied now if its assignment
        /// exists, or parked until OnTaskAssignResources creates that assignment.
        /// </summary>
        private void OnTaskResourceAssignKeyFrames(IEvent<ProgrammeTaskResourceAssignKeyFramesData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var data = iEvent.Data;
            if (OnKeyframeEvent(data, iEvent, out ResourceTaskAssignment assignment))
            {
                ApplyKeyframes(data.InstanceIndices, data.KeyFrameSets, assignment.Task, assignment);
            }
            else
            {
                PendingKeyframeEvents.Add(data);
            }
        }

        /// <summary>
        /// Pairs indices with sets by position and stops at the shorter list. Example: indices [4,
        /// 7, 9] with two sets updates instances 4 and 7 and ignores 9. The event is raised even
        /// when no pair is applied.
        /// </summary>
        private void ApplyKeyframes(List<int> instanceIndices, List<KeyFrameSet> keyFrameSets, ProgrammeTask task, ResourceTaskAssignment assignment)
        {
            var indicesCount = Math.Min(instanceIndices.Count, keyFrameSets.Count);
            for (var i = 0; i < indicesCount; i++)
            {
                assignment.GetOrCreateInstance(instanceIndices[i]).KeyFrames = keyFrameSets[i];
            }
            OnTaskResourceAssignedKeyFrames.Invoke(task, assignment);
        }

        private void OnTaskResourceAssignKeyFrameSetBatch(IEvent<ProgrammeTaskResourceAssignKeyFrameSetBatchData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var data = iEvent.Data;
            if (OnKeyframeEvent(data, iEvent, out ResourceTaskAssignment assignment))
            {
                ApplyKeyframeSetBatch(data, assignment.Task, assignment);
            }
            else
            {
                PendingKeyframeEvents.Add(data);
            }
        }

        /// <summary>
        /// Rebuilds the assignment's full index/set lists, folds the batch into them and reapplies
        /// every set through ApplyKeyframes. Example: instances 0 and 2 have keyframes and a batch
        /// arrives for instance 1 with set data, giving indices [0, 2, 1] with a new set for 1.
        /// </summary>
        private void ApplyKeyframeSetBatch(ProgrammeTaskResourceAssignKeyFrameSetBatchData data, ProgrammeTask task, ResourceTaskAssignment assignment)
        {
            List<int> keyFrameInstanceIndices = new List<int>();
            List<KeyFrameSet> keyFrameSets = new List<KeyFrameSet>();

            foreach (ResourceInstance instance in assignment.Instances)
            {
                if (instance.KeyFrames != null)
                {
                    keyFrameInstanceIndices.Add(instance.Index);
                    keyFrameSets.Add(instance.KeyFrames);
                }
            }

            var instanceIndex = data.InstanceIndex;
            var keyFrameSetData = data.KeyFrameSetData;
            var keyFrameInstanceIndex = keyFrameInstanceIndices?.IndexOf(instanceIndex) ?? -1;
            // A batch for an instance with no keyframes yet can only start a new set if it carries
            // set data; otherwise it is dropped.
            if (keyFrameInstanceIndex < 0 && keyFrameSetData == null)
            {
                // Should only ever see a -1 in a keyframe set creation data.
                return;
            }
            if (keyFrameInstanceIndex < 0)
            {
                keyFrameInstanceIndices.Add(instanceIndex);
                keyFrameSets.Add(new KeyFrameSet(keyFrameSetData));
            }
            else
            {
                // The existing set is changed in place, so the reapply below assigns the same
                // object back to its instance.
                keyFrameSets[keyFrameInstanceIndex].ApplyKeyFrameSetBatch(keyFrameSetData, data.BatchIdStart, data.BatchSize);
            }

            ApplyKeyframes(keyFrameInstanceIndices, keyFrameSets, task, assignment);
        }

        /// <summary>
        /// Follows the same apply-or-park pattern as the other keyframe handlers, using the removal
        /// data.
        /// </summary>
        private void OnTaskResourceRemoveKeyFrameSet(IEvent<ProgrammeTaskResourceRemoveKeyFrameSetData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var data = iEvent.Data;
            if (OnKeyframeEvent(data, iEvent, out ResourceTaskAssignment assignment))
            {
                RemoveKeyframeSet(data, assignment.Task, assignment);
            }
            else
            {
                PendingKeyframeEvents.Add(data);
            }
        }

        /// <summary>
        /// Marks the instance removed and raises OnTaskAssignedResources for the task rather than
        /// the keyframe event.
        /// </summary>
        private void RemoveKeyframeSet(ProgrammeTaskResourceRemoveKeyFrameSetData data, ProgrammeTask task, ResourceTaskAssignment assignment)
        {
            assignment.SetInstanceRemoved(data.InstanceIndex);
            OnTaskAssignedResources.Invoke(task, task.ResourceAssignments);
        }

        /// <summary>
        /// Records the event before the lookup, so it is stored whether applied now or parked.
        /// Returns true only when the task exists and has an assignment with the same resource id
        /// and GUID.
        /// </summary>
        private bool OnKeyframeEvent(ProgrammeTaskResourceData data, IEvent iEvent, out ResourceTaskAssignment assignment)
        {
            assignment = null;
            StoreResourceKeyframeEvent(data.GUID, iEvent);

            // Check that the programme is aware of the keyframe-related communication so it can apply them while the task is bimlinked
            if (CurrentProgramme.TaskMap.TryGetValue(data.TaskId, out var task))
            {
                foreach (var resourceTaskAssignment in task.ResourceAssignments)
                {
                    if (resourceTaskAssignment.Resource.UniqueId == data.ResourceId && resourceTaskAssignment.GUID == data.GUID)
                    {
                        assignment = resourceTaskAssignment;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Appends to the GUID's list and creates the list on first use, so a GUID's history grows
        /// with each keyframe event.
        /// </summary>
        private void StoreResourceKeyframeEvent(string assignmentGuid, IEvent iEvent)
        {
            if (!AssignmentGuidToKeyframeEvents.TryGetValue(assignmentGuid, out var events))
            {
                AssignmentGuidToKeyframeEvents.Add(assignmentGuid, events = new List<IEvent>());
            }
            events.Add(iEvent);
        }


        /// <summary>
        /// Manually calling this is typically a sign that the assignment GUID passed in is stale.
        /// </summary>
        public void ReplayKeyframeEvents(string assignmentGuid)
        {
            if (assignmentGuid is null || !AssignmentGuidToKeyframeEvents.Remove(assignmentGuid, out List<IEvent> events)) return;
            for (var index = 0; index < events.Count; index++)
            {
                try
                {
                    EventSourcingApi.Callbacks.Invoke(events[index]);
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            }
        }

        /// <summary>
        /// Replaces the task's previous search-set links in BimLinks with the incoming ones; null
        /// data just removes them. OnTaskEditedLocally fires only for events that originated
        /// locally.
        /// </summary>
        private void OnTaskAssignSearchSetBimLinksInternal(IEvent<ProgrammeTaskAssignSearchSetBimLinksData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var data = iEvent.Data;
            if (!CurrentProgramme.TaskMap.TryGetValue(data.TaskId, out ProgrammeTask task)) return;
            if (task.HasSearchSetBimLinks)
            {
                task.BimLinks.Remove(task.SearchSetBimLinks);
            }

            if (data.TaskSearchSetBimLinks != null)
            {
                task.BimLinks.Add(data.TaskSearchSetBimLinks);
            }
            task.SearchSetBimLinks = data.TaskSearchSetBimLinks;
            OnTaskAssignSearchSetBimLinks.Invoke(task);

            if (iEvent.IsLocal) OnTaskEditedLocally.Invoke(task);
        }

        /// <summary>
        /// Same replace-or-clear pattern as the search-set handler, applied to the task's manual
        /// BIM links.
        /// </summary>
        private void OnTaskAssignManualBimLinksInternal(IEvent<ProgrammeTaskAssignManualBimLinkData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var data = iEvent.Data;
            if (!CurrentProgramme.TaskMap.TryGetValue(data.TaskId, out ProgrammeTask task)) return;
            if (task.HasManualBimLinks)
            {
                task.BimLinks.Remove(task.ManualBimLinks);
            }
            if (data.TaskManualBimLinks != null)
            {
                task.BimLinks.Add(data.TaskManualBimLinks);
            }
            task.ManualBimLinks = data.TaskManualBimLinks;
            OnTaskAssignManualBimLinks.Invoke(task);


            if (iEvent.IsLocal) OnTaskEditedLocally.Invoke(task);
        }

        /// <summary>
        /// No event is raised when CreateTask returns null. The PDS event fires only when
        /// AddPdsFields reports a change.
        /// </summary>
        private void OnProgrammeTaskCreate(IEvent<ProgrammeTaskCreateData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var task = iEvent.Data.CreateTask(CurrentProgramme);
            if (task == null) return;

            // Add Pds fields if found
            if (CurrentProgramme.AddPdsFields(task)) OnProgrammePdsFieldsChanged.Invoke(CurrentProgramme);

            OnProgrammeTaskCreated.Invoke(task);
        }

        /// <summary>
        /// On reparenting, the previous parent is raised as edited before the edited task, so both
        /// sides of the move get refreshed.
        /// </summary>
        private void OnProgrammeTaskEdit(IEvent<ProgrammeTaskEditData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            if (iEvent.Data.EditTask(CurrentProgramme, out ProgrammeTask editedTask, out ProgrammeTask previousParentTask))
            {
                if (CurrentProgramme.AddPdsFields(editedTask)) OnProgrammePdsFieldsChanged.Invoke(CurrentProgramme);
                if (previousParentTask != null)
                    OnProgrammeTaskEdited.Invoke(previousParentTask);
                OnProgrammeTaskEdited.Invoke(editedTask);

                if (iEvent.IsLocal) OnTaskEditedLocally.Invoke(editedTask);
            }
        }

        /// <summary>
        /// Only the name is changed; a unique id not in TaskMap is ignored.
        /// </summary>
        private void OnProgrammeTaskRename(IEvent<ProgrammeTaskRenameData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var data = iEvent.Data;
            if (!CurrentProgramme.TaskMap.TryGetValue(data.UniqueId, out ProgrammeTask task)) return;
            task.Name = data.Name;
            OnProgrammeTaskRenamed.Invoke(task);
        }

        /// <summary>
        /// Detaches the task from the programme's list and map, from its parent, and from its
        /// neighbours' dependency lists. This handler does not touch the task's children or its
        /// resource assignments.
        /// </summary>
        private void OnProgrammeTaskRemove(IEvent<ProgrammeTaskRemoveData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var data = iEvent.Data;
            if (!CurrentProgramme.TaskMap.TryGetValue(data.UniqueId, out ProgrammeTask task)) return;
            CurrentProgramme.Tasks.Remove(task);
            CurrentProgramme.TaskMap.Remove(data.UniqueId);
            task.ParentTask?.ChildTasks.Remove(task);
            foreach (var successor in task.Sucessors) successor.Predecessors.Remove(task);
            foreach (var predecessor in task.Predecessors) predecessor.Sucessors.Remove(task);
            OnProgrammeTaskRemoved.Invoke(task);
        }

        /// <summary>
        /// The excluded set is replaced wholesale by the event's list, not merged with it.
        /// </summary>
        private void OnProgrammeExcludeResources(IEvent<ProgrammeExcludeResourcesData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var resourceList = iEvent.Data.ResourceIdList;
            CurrentProgramme.ExcludedResources.Clear();
            CurrentProgramme.ExcludedResources.UnionWith(resourceList);
            OnProgrammeExcludedResources.Invoke(CurrentProgramme);
        }

        /// <summary>
        /// As with resources, the excluded task set is cleared and refilled from the event's list.
        /// </summary>
        private void OnProgrammeExcludeTasks(IEvent<ProgrammeExcludeTasksData> iEvent)
        {
            if (IgnoreOrDelayUntilProgrammeHasLoaded(iEvent)) return;
            var taskList = iEvent.Data.TaskIdList;
            CurrentProgramme.ExcludedTasks.Clear();
            CurrentProgramme.ExcludedTasks.UnionWith(taskList);
            OnProgrammeExcludedTasks.Invoke(CurrentProgramme);
        }
    }
}
