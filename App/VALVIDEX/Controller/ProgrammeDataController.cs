/*
 * Turns programme, resource, task and key-frame edits into events sent under the current
 * programme's id, so the event-sourcing service stays the record of every change. Reads come from
 * CurrentProgramme, which the event controller owns. Resource and assignment edits, and key-frame
 * batch edits when an undo group is open, go through the undo/redo controller with an inverse
 * event as the undo. The rest go to the event API directly. Editing a task's dates also
 * renormalizes its resource key frames and moves its generated child tasks, and each child is
 * edited the same way in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VALVIDEX.Placement;
using TELSANIA.Resources;

namespace VALVIDEX.Controller
{
    public class ProgrammeDataController : IProgrammeDataController
    {
        public readonly ICloudFilesApi CloudFiles;
        public readonly IEventSourcingApi EventSourcingApi;
        public readonly IProgrammeDataEventController ProgrammeDataEventController;
        public readonly IUndoRedoEventSourcedController UndoRedo;
        public readonly IResourceProjectObjectController ResourceProjectObjectController;

        public Programme CurrentProgramme => ProgrammeDataEventController.CurrentProgramme;

        public ProgrammeDataController(ICloudFilesApi cloudFiles, IEventSourcingApi eventSourcingApi, IProgrammeDataEventController programmeDataEventController, 
                                       IUndoRedoEventSourcedController undoRedo, IResourceProjectObjectController resourceProjectObjectController)
        {
            CloudFiles = cloudFiles;
            EventSourcingApi = eventSourcingApi;
            ProgrammeDataEventController = programmeDataEventController;
            UndoRedo = undoRedo;
            ResourceProjectObjectController = resourceProjectObjectController;
        }

        /// <summary>
        /// Uploads the programme first, and sends the create event only from the upload callback,
        /// keyed by the uploaded file's UniqueId. onEmpty goes straight to the upload helper.
        /// </summary>
        public IEnumerator CreateProgramme(Programme programme, Action<string> onEmpty)
        {
            return ProgrammeData.UploadProgramme(CloudFiles, programme, file => {

                ProgrammeCreateData createData = new ProgrammeCreateData()
                {
                    UniqueId = file.UniqueId,
                    BucketKey = file.BucketKey,
                    ObjectId = file.ObjectKey
                };

                EventSourcingApi.SendEvent(file.UniqueId, createData);

            }, onEmpty);
        }

        /// <summary>
        /// Same create event as the coroutine overload, for a file that is already stored.
        /// </summary>
        public void CreateProgramme(ProgrammeFile file)
        {
            ProgrammeCreateData createData = new ProgrammeCreateData()
            {
                UniqueId = file.UniqueId,
                BucketKey = file.BucketKey,
                ObjectId = file.ObjectKey
            };

            EventSourcingApi.SendEvent(file.UniqueId, createData);
        }

        /// <summary>
        /// Needs a loaded CurrentProgramme: the download callback reads its task map and sends the
        /// refresh event under the current programme's id, not the file's id.
        /// </summary>
        public IEnumerator RefreshProgramme(ProgrammeFile file, Action<string> onEmpty)
        {
            yield return ProgrammeData.DownloadProgramme(
                CloudFiles, 
                file.BucketKey, 
                file.ObjectKey,
                programme => {

                    //= Before doing anything else, refresh programme dates in the event history
                    RenormalizeProgrammeEventsForNewVersion(CurrentProgramme, programme);

                    var programmeRefreshData = new ProgrammeRefreshData
                    {
                        UniqueId = file.UniqueId,
                        BucketKey = file.BucketKey,
                        ObjectId = file.ObjectKey
                    };

                    EventSourcingApi.SendEvent(CurrentProgramme.UniqueId, programmeRefreshData);
                },
                onEmpty);
        }

        /// <summary>
        /// For each task in the new version that matches an old task by UniqueId, is not IsCreated
        /// and is IsImportedEditableTask, and whose dates differ, moves the old task's key frames
        /// and generated children to the new dates. Only EditTaskDependants is called, so no edit
        /// event is sent for the task itself.
        /// </summary>
        private void RenormalizeProgrammeEventsForNewVersion(Programme oldVersion, Programme newVersion)
        {
            List<ProgrammeTask> newVersionTasks = newVersion.Tasks;
            for (int i = 0; i < newVersionTasks.Count; ++i)
            {
                ProgrammeTask newTask = newVersionTasks[i];

                if (oldVersion.TaskMap.TryGetValue(newTask.UniqueId, out ProgrammeTask oldTask) == false)
                    continue;

                if (oldTask.IsCreated)
                    continue;

                if (oldTask.IsImportedEditableTask == false)
                    continue;
                
                //= If dates don't match, renormalize keyframes to new dates
                if (oldTask.CompareDates(newTask) != 0)
                {
                    // Keeps the old task's identity, parent id (-1 if it has none) and fields,
                    // takes the new version's dates, and sets the first argument to false, the
                    // same flag the edit path reads as TrimKeyFrames, so key frames are rescaled
                    // rather than trimmed.
                    var editData = new ProgrammeTaskEditData
                    (
                        false,
                        new Reference<int>(oldTask.ParentTask?.UniqueId ?? -1),
                        new Reference<string>(oldTask.UniqueTaskId), 
                        oldTask.UniqueId, 
                        oldTask.Name, 
                        newTask.StartDateTime, 
                        newTask.FinishDateTime,
                        new Reference<Dictionary<string, string>>(oldTask.PdsFields)
                    );

                    EditTaskDependants(oldTask, editData);
                }
            }
        }

        /// <summary>
        /// Does nothing when no programme is loaded.
        /// </summary>
        public void RemoveProgramme()
        {
            if (CurrentProgramme == null)
                return;

            // order matters so we remove link resources first
            for (var i = 0; i < CurrentProgramme.Tasks.Count; i++)
            {
                // Every resource assignment on every task has its placed instance removed by GUID
                // before the programme's remove event is sent.
                foreach (var resourceAssignment in CurrentProgramme.Tasks[i].ResourceAssignments)
                {
                    ResourceProjectObjectController.RemoveExistingInstance(resourceAssignment.GUID);
                }
            }

            var removeData = new ProgrammeRemoveData()
            {
                UniqueId = CurrentProgramme.UniqueId,
            };
            
            EventSourcingApi.SendEvent(CurrentProgramme.UniqueId,  removeData);
        }

        /// <summary>
        /// Returns false without sending anything when no programme is loaded. Otherwise it fills
        /// in the programme and a fresh id on the caller's data object.
        /// </summary>
        public bool CreateResource(ProgrammeResourceCreateData programmeResourceCreateData)
        {
            if (CurrentProgramme == null)
                return false;

            int uniqueId = GetUniqueId(CurrentProgramme.ResourceMap);
            programmeResourceCreateData.Programme = CurrentProgramme;
            programmeResourceCreateData.UniqueId = uniqueId;

            // The undo is a remove event for the new id, so undoing the create deletes the
            // resource again.
            var removeResourceEvent = new ProgrammeResourceRemoveData(programmeResourceCreateData.UniqueId, true);
            SendEventWithUndo(programmeResourceCreateData, removeResourceEvent);

            return true;
        }

        /// <summary>
        /// The undo is built from the resource's current values before the update event is sent.
        /// </summary>
        public void UpdateResource(ProgrammeResourceUpdateData data)
        {
            if (CurrentProgramme == null)
                return;

            data.Programme = CurrentProgramme;

            var undoData = new ProgrammeResourceUpdateData();

            if (CurrentProgramme.ResourceMap.TryGetValue(data.UniqueId, out ProgrammeResource oldResource))
            {
                undoData.CopyFrom(oldResource);
            }
            else
            {
                // If the id is unknown, a warning is logged and an undo with default values is
                // still sent with the update.
                Log.Warning($"Unable to find a resource with UniqueID {data.UniqueId} in the programme.");
            }

            SendEventWithUndo(data, undoData);
        }

        /// <summary>
        /// Ignored when no programme is loaded or the data is null. The original create data serves
        /// as the undo, so undo brings the resource back with its old id.
        /// </summary>
        public void RemoveResource(ProgrammeResourceCreateData createdResource)
        {
            if (CurrentProgramme == null || createdResource == null)
                return;

            var data = new ProgrammeResourceRemoveData(createdResource.UniqueId, true);

            SendEventWithUndo(data, createdResource);
        }

        /// <summary>
        /// Sends one event holding the task's existing assignments plus one new assignment with a
        /// fresh GUID, returned through assignmentGuid. The undo event holds the assignments as
        /// they were. It returns false and a null GUID when no programme is loaded.
        /// </summary>
        public bool TaskAppendResource(ProgrammeTask task, ProgrammeResource resource, out string assignmentGuid, string workZoneGuid = null)
        {
            if (CurrentProgramme == null)
            {
                assignmentGuid = null;
                return false;
            }

            var originalAssignmentData = new ProgrammeTaskAssignResourcesData(task.UniqueId, task.ResourceAssignments, false);

            var assignmentData = new ProgrammeTaskAssignResourcesData(task.UniqueId, task.ResourceAssignments, false);

            assignmentGuid = Guid.NewGuid().ToString();

            // The new assignment takes its count from resource.Allocation.Count, Constant growth,
            // and the optional work zone GUID.
            assignmentData.Assignments.Add(new ProgrammeTaskAssignResourcesData.Assignment(resource.UniqueId, assignmentGuid, resource.Allocation.Count, ResourceGrowthType.Constant, workZoneGuid));

            SendEventWithUndo(assignmentData, originalAssignmentData);

            return true;
        }

        /// <summary>
        /// Replaces the task's whole assignment list. The undo carries the current list. An empty
        /// list, as RemoveTask passes, clears every assignment.
        /// </summary>
        public void TaskAssignResources(ProgrammeTask task, List<ResourceTaskAssignment> newResourceAssignments)
        {
            if (CurrentProgramme == null)
                return;

            var originalAssignmentData = new ProgrammeTaskAssignResourcesData(task.UniqueId, task.ResourceAssignments, true);

            var assignmentData = new ProgrammeTaskAssignResourcesData(task.UniqueId, newResourceAssignments, false);

            SendEventWithUndo(assignmentData, originalAssignmentData);
        }

        /// <summary>
        /// Callers check for a loaded programme first, because this reads CurrentProgramme.UniqueId
        /// directly.
        /// </summary>
        private void SendEventWithUndo<TData>(TData data, IEventData undo)
            where TData : class, IEventData
        {
            UndoRedo.SendEventWithUndo(CurrentProgramme.UniqueId, data, undo);
        }

        /// <summary>
        /// instanceIndices[i] is paired with changeTrackings[i], so changeTrackings needs at least
        /// as many entries. Each tracking is disposed after its events are sent, so callers must
        /// not reuse them. A null or empty index list does nothing.
        /// </summary>
        public void TaskResourceAssignKeyFrames(ResourceTaskAssignment assignment, List<int> instanceIndices, List<KeyFrameSet.ChangeTracking> changeTrackings)
        {
            if (instanceIndices.IsNullOrEmpty()) return;

            for (int i = 0; i < instanceIndices.Count; ++i)
            {
                int instanceIndex = instanceIndices[i];
                KeyFrameSet.ChangeTracking changeTracking = changeTrackings[i];
                TaskResourceAssignInstanceKeyFrames(assignment, instanceIndex, changeTracking);
                changeTracking.Dispose();
            }
        }

        /// <summary>
        /// Nothing is sent when no programme is loaded or the tracking recorded no changes.
        /// </summary>
        public void TaskResourceAssignInstanceKeyFrames(ResourceTaskAssignment assignment, int instanceIndex, KeyFrameSet.ChangeTracking changeTracking)
        {
            if (CurrentProgramme == null)
                return;

            if (changeTracking.HasTrackedChanges == false)
                return;

            TaskResourceAssignInstanceKeyFramesBatches(assignment, instanceIndex, changeTracking);
        }

        private void TaskResourceAssignInstanceKeyFramesBatches(ResourceTaskAssignment assignment, int instanceIndex, KeyFrameSet.ChangeTracking changeTracking)
        {
            // GetOrCreateInstance makes sure the instance exists before its key frames are read
            // for batching.
            KeyFrameSet keyFrameSet = assignment.GetOrCreateInstance(instanceIndex).KeyFrames;

            // One event is sent for each changed batch, covering BatchSize key frames from
            // BatchIdStart, with the new key frames as data.
            foreach (KeyFrameSet.ChangeBatch batch in changeTracking.GetChangeBatches(keyFrameSet))
            {
                var data = new ProgrammeTaskResourceAssignKeyFrameSetBatchData
                {
                    TaskId = assignment.Task.UniqueId,
                    ResourceId = assignment.Resource.UniqueId,
                    AssignmentGuid = assignment.GUID,
                    InstanceIndex = instanceIndex,
                    BatchIdStart = batch.BatchIdStart,
                    BatchSize = batch.BatchCount,
                    KeyFrameSetData = batch.NewBatch
                };

                // The undo holds the batch's old key frames and is built only inside an open
                // undo/redo group. Otherwise it is null.
                var undo = IUndoRedoGroup.Current == null
                    ? null
                    : new ProgrammeTaskResourceAssignKeyFrameSetBatchData
                    {
                        TaskId = data.TaskId,
                        ResourceId = data.ResourceId,
                        AssignmentGuid = assignment.GUID,
                        InstanceIndex = data.InstanceIndex,
                        BatchIdStart = data.BatchIdStart,
                        BatchSize = data.BatchSize,
                        KeyFrameSetData = batch.OldBatch
                    };

                SendEventWithUndo(data, undo);
            }
        }

        /// <summary>
        /// Sent straight to the event API, so removing an instance's key frames adds no undo step.
        /// </summary>
        public void TaskResourceRemoveInstanceKeyFrames(ResourceTaskAssignment assignment, int instanceIndex)
        {
            if (CurrentProgramme == null)
                return;

            var data = new ProgrammeTaskResourceRemoveKeyFrameSetData
            {
                TaskId = assignment.Task.UniqueId,
                ResourceId = assignment.Resource.UniqueId,
                AssignmentGuid = assignment.GUID,
                InstanceIndex = instanceIndex,
            };

            EventSourcingApi.SendEvent(CurrentProgramme.UniqueId, data);
        }

        public void TaskAssignSearchSetBimLinks(int programmeTaskUniqueId, TaskSearchSetBimLinks taskSearchSetBimLinks)
        {
            if (CurrentProgramme == null)
                return;

            var data = new ProgrammeTaskAssignSearchSetBimLinksData
            {
                TaskId = programmeTaskUniqueId,
                TaskSearchSetBimLinks = taskSearchSetBimLinks
            };
            EventSourcingApi.SendEvent(CurrentProgramme.UniqueId, data);
        }

        public void TaskAssignManualBimLinks(int programmeTaskUniqueId, TaskManualBimLinks links)
        {
            if (CurrentProgramme == null)
                return;

            var data = new ProgrammeTaskAssignManualBimLinkData
            {
                TaskId = programmeTaskUniqueId,
                TaskManualBimLinks = links
            };

            EventSourcingApi.SendEvent(CurrentProgramme.UniqueId, data);
        }

        private static readonly Random Random = new Random();
        
        /// <summary>
        /// Draws random ids from 0 to int.MaxValue - 1 until one is not already a key in the map.
        /// All callers share the one static Random.
        /// </summary>
        private static int GetUniqueId<T>(Dictionary<int, T> existingIdMap)
        {
            int uniqueId;
            do
            {
                uniqueId = Random.Next(0, int.MaxValue);
            } while (existingIdMap.ContainsKey(uniqueId));

            return uniqueId;
        }

        /// <summary>
        /// Returns -1 without sending when no programme is loaded. An id is drawn only when the
        /// data has none. The id is returned as soon as the event is sent, before onSuccess or
        /// onFailure runs.
        /// </summary>
        public int CreateTask(ProgrammeTaskCreateData data, Action<IEvent> onSuccess, Action onFailure)
        {
            if (CurrentProgramme == null)
                return -1;

            if (data.HasNoId)
            {
                data.UniqueId = GetUniqueId(CurrentProgramme.TaskMap);
            }
     
            EventSourcingApi.SendEvent(CurrentProgramme.UniqueId, data, onSuccess, onFailure);
            return data.UniqueId;
        }

        /// <summary>
        /// Does nothing if the task id is not in the current programme's task map.
        /// </summary>
        public void EditTask(ProgrammeTaskEditData editData)
        {
            if (CurrentProgramme == null)
                return;

            if (CurrentProgramme.TaskMap.TryGetValue(editData.UniqueId, out ProgrammeTask taskToEdit))
            {
                EditTask(taskToEdit, editData);
            }
        }
        
        /// <summary>
        /// Dependants are handled before the task's own event, so they read the task's start and
        /// finish dates as they stand before this edit.
        /// </summary>
        private void EditTask(ProgrammeTask taskToEdit, ProgrammeTaskEditData editData)
        {
            EditTaskDependants(taskToEdit, editData);

            EventSourcingApi.SendEvent(CurrentProgramme.UniqueId, editData);
        }

        /// <summary>
        /// Runs key-frame renormalization and child-task moves with the same new dates and trim
        /// flag. Children are only visited when the task has any.
        /// </summary>
        private void EditTaskDependants(ProgrammeTask taskToEdit, ProgrammeTaskEditData editData)
        {
            // Update any dependants
            UpdateResourceAssignmentKeyframes(taskToEdit, (DateTime) editData.TaskStartDate, (DateTime) editData.TaskEndDate, editData.TrimKeyFrames);

            if (taskToEdit.ChildTasks.Count > 0)
            {
                UpdateCreatedChildTasks(taskToEdit, (DateTime) editData.TaskStartDate, (DateTime) editData.TaskEndDate, editData.TrimKeyFrames);
            }
        }

        /// <summary>
        /// When trimming, key frames are left as they are. Otherwise each instance's non-empty key
        /// frame set is cloned and rescaled on the clone from the task's current span to the new
        /// one. The change tracking then sends the difference as batch events, and the using
        /// statement disposes it afterwards.
        /// </summary>
        private void UpdateResourceAssignmentKeyframes(ProgrammeTask taskToEdit, DateTime newStartDate, DateTime newEndDate, bool trimKeyframes)
        {
            if (trimKeyframes)
                return;
            
            //= If dates don't match, renormalize any key frames on the resources
            foreach (ResourceTaskAssignment resourceAssignment in taskToEdit.ResourceAssignments)
            {
                foreach (ResourceInstance resourceInstance in resourceAssignment.Instances)
                {
                    KeyFrameSet keyFrames = resourceInstance.KeyFrames;
                    if (keyFrames == null || keyFrames.Count == 0) continue;

                    using var keyFrameChangeTracking = keyFrames.Clone().GetChangeTracking();
                    keyFrameChangeTracking.KeyFrameSet.RenormalizeDates(taskToEdit.StartDateTime, taskToEdit.FinishDateTime, newStartDate, newEndDate);
                    TaskResourceAssignInstanceKeyFrames(resourceAssignment, resourceInstance.Index, keyFrameChangeTracking);
                }
            }
        }

        /// <summary>
        /// The parent's old dates are taken once, before any child edit runs. Only children flagged
        /// IsCreatedByLorsaniaBuilder are moved. Each child goes through EditTask, so its own key
        /// frames and generated children follow with the same trim flag.
        /// </summary>
        private void UpdateCreatedChildTasks(ProgrammeTask parentTask, DateTime newStartDate, DateTime newEndDate, bool trimKeyframes)
        {
            DateTime parentOldStartDate = parentTask.StartDateTime;
            DateTime parentOldFinishDate = parentTask.FinishDateTime;
            
            foreach (ProgrammeTask childTask in parentTask.ChildTasks)
            {
                if (childTask.IsCreatedByLorsaniaBuilder == false)
                    continue;

                DateTime oldStartDate = childTask.StartDateTime;
                DateTime oldFinishDate = childTask.FinishDateTime;
                DateTime startDate;
                DateTime finishDate;

                // Trimming clamps the child into the new span. Example: a child at days 2–8 with a
                // new parent span of days 4–6 becomes days 4–6, and a child at days 5–5.5 is left
                // as it is.
                if (trimKeyframes)
                {
                    //= Exclude kfs before new start date
                    startDate = oldStartDate < newStartDate ? newStartDate : oldStartDate;

                    //= Exclude kfs after new end date
                    finishDate = oldFinishDate > newEndDate ? newEndDate : oldFinishDate;
                }
                else
                {
                    //= Calculate a scale-factor of the existing timeperiod between child tasks
                    double startOffset = DateTimePeriod.InverseLerp(parentOldStartDate, parentOldFinishDate, oldStartDate);
                    startDate = DateTimePeriod.Lerp(newStartDate, newEndDate, startOffset);
                    DateTimeTrimExtensions.TrimDate(DateTimeTrim.Second, ref startDate);

                    double endOffset = DateTimePeriod.InverseLerp(parentOldStartDate, parentOldFinishDate, oldFinishDate);
                    finishDate = DateTimePeriod.Lerp(newStartDate, newEndDate, endOffset);
                    DateTimeTrimExtensions.TrimDate(DateTimeTrim.Second, ref finishDate);
                }

                // The edit keeps the child's parent id (-1 when it has none), task id, name and
                // fields, and passes the trim flag on.
                var editData = new ProgrammeTaskEditData
                (
                    trimKeyframes,
                    new Reference<int>(childTask.ParentTask?.UniqueId ?? -1),
                    new Reference<string>(childTask.UniqueTaskId),
                    childTask.UniqueId, 
                    childTask.Name, 
                    startDate, 
                    finishDate,
                    new Reference<Dictionary<string, string>>(childTask.PdsFields)
                );
                EditTask(childTask, editData);
            }
        }

        public void RenameTask(ProgrammeTaskRenameData renameData)
        {
            if (CurrentProgramme == null)
                return;

            EventSourcingApi.SendEvent(CurrentProgramme.UniqueId, renameData);
        }

        /// <summary>
        /// Does nothing when no programme is loaded or the id is not in the task map.
        /// </summary>
        public void RemoveTask(ProgrammeTaskRemoveData removeData)
        {
            if (CurrentProgramme == null || CurrentProgramme.TaskMap.TryGetValue(removeData.UniqueId,  out ProgrammeTask task) == false)
                return;
            
            // Any assignments are cleared through the undoable assignment event before their
            // placed instances are removed by GUID.
            if (task.ResourceAssignments != null && task.ResourceAssignments.Count > 0)
            {
                TaskAssignResources(task, new List<ResourceTaskAssignment>());
            }
            
            foreach (ResourceTaskAssignment resourceAssignment in task.ResourceAssignments)
            {
                ResourceProjectObjectController.RemoveExistingInstance(resourceAssignment.GUID);
            }
            
            // Child tasks are removed depth-first, each with its own assignments, before this
            // task's remove event is sent.
            foreach (ProgrammeTask childTask in task.ChildTasks)
            {
                RemoveTask(new ProgrammeTaskRemoveData(childTask.UniqueId));
            }
            
            EventSourcingApi.SendEvent(CurrentProgramme.UniqueId, removeData);
        }

        /// <summary>
        /// Sends the whole set as a list, replacing the exclusion list. An empty set sends an empty
        /// list.
        /// </summary>
        public void SetExcludedResources(HashSet<int> excludedResources)
        {
            if (CurrentProgramme == null) return;

            var data = new ProgrammeExcludeResourcesData
            {
                ResourceIdList = new List<int>(excludedResources),
            };

            EventSourcingApi.SendEvent(CurrentProgramme.UniqueId, data);
        }

        /// <summary>
        /// Same as resource exclusions, for task ids.
        /// </summary>
        public void SetExcludedTasks(HashSet<int> excludedTasks)
        {
            if (CurrentProgramme == null) return;

            var data = new ProgrammeExcludeTasksData
            {
                TaskIdList = new List<int>(excludedTasks),
            };

            EventSourcingApi.SendEvent(CurrentProgramme.UniqueId, data);
        }
    }
}
