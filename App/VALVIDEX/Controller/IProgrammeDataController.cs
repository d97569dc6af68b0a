/*
 * Declares the controller contract for the current programme. It covers creating, refreshing and
 * removing the programme and excluding resources and tasks through int sets. It also covers
 * creating, editing and removing tasks and resources. Other methods assign resources, key frames
 * and manual or search-set BIM links to tasks.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TELSANIA.Resources;

namespace VALVIDEX.Controller
{
    public interface IProgrammeDataController
    {
        Programme CurrentProgramme { get; }


        /// <summary>
        /// Unlike the ProgrammeFile overload below, it returns an IEnumerator and takes an onEmpty
        /// callback receiving a string, as RefreshProgramme also does.
        /// </summary>
        IEnumerator CreateProgramme(Programme programme, Action<string> onEmpty);


        void CreateProgramme(ProgrammeFile file);


        IEnumerator RefreshProgramme(ProgrammeFile file, Action<string> onEmpty);


        void SetExcludedResources(HashSet<int> excludedResources);


        void SetExcludedTasks(HashSet<int> excludedTasks);


        void RemoveProgramme();


        //  CRUD for tasks

        int CreateTask(ProgrammeTaskCreateData data, Action<IEvent> onSuccess, Action onFailure);


        void RenameTask(ProgrammeTaskRenameData renameData);


        void EditTask(ProgrammeTaskEditData editData);


        void RemoveTask(ProgrammeTaskRemoveData removeData);


        void TaskAssignResources(ProgrammeTask task,
            List<ResourceTaskAssignment> assignments);


        /// <summary>
        /// Reports its outcome through the bool and the out assignmentGuid; workZoneGuid is null
        /// when callers omit it.
        /// </summary>
        bool TaskAppendResource(ProgrammeTask task,
            TELSANIA.Resources.ProgrammeResource resource, out string assignmentGuid, string workZoneGuid = null);


        void TaskResourceAssignKeyFrames(ResourceTaskAssignment assignment,
            List<int> instanceIndices, List<KeyFrameSet.ChangeTracking> changeTrackings);


        /// <summary>
        /// Single-instance form of TaskResourceAssignKeyFrames, paired with
        /// TaskResourceRemoveInstanceKeyFrames at the end of the interface.
        /// </summary>
        void TaskResourceAssignInstanceKeyFrames(ResourceTaskAssignment assignment,
            int instanceIndex, KeyFrameSet.ChangeTracking changeTracking);


        void TaskAssignManualBimLinks(int programmeTaskUniqueId,
            TaskManualBimLinks links);


        void TaskAssignSearchSetBimLinks(int programmeTaskUniqueId,
            TaskSearchSetBimLinks taskSearchSetBimLinks);


        bool CreateResource(ProgrammeResourceCreateData programmeResourceCreateData);


        void UpdateResource(ProgrammeResourceUpdateData data);


        void RemoveResource(ProgrammeResourceCreateData createdResource);

        void TaskResourceRemoveInstanceKeyFrames(
            ResourceTaskAssignment assignment, int instanceIndex);
    }
}
