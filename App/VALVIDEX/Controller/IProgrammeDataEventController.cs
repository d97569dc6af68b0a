using System;
using System.Collections.Generic;

using TELSANIA.Resources;

namespace VALVIDEX.Controller
{
    /// <summary>
    /// Raises events after programme, resource and task changes so views can update.
    /// </summary>
    public interface IProgrammeDataEventController
    {
        //  Programme
        Programme CurrentProgramme { get; }


        /// <summary>
        /// Fires before creation, carrying the input data rather than the built programme.
        /// </summary>
        event Action<ProgrammeCreateData> OnProgrammeCreating;


        event Action<Programme> OnProgrammeCreated;


        /// <summary>
        /// Fires when the programme's Pds fields change.
        /// </summary>
        event Action<Programme> OnProgrammePdsFieldsChanged;


        /// <summary>
        /// Fires after the excluded resource ids change.
        /// </summary>
        event Action<Programme> OnProgrammeExcludedResources;


        /// <summary>
        /// Fires after the excluded task ids change.
        /// </summary>
        event Action<Programme> OnProgrammeExcludedTasks;


        /// <summary>
        /// Triggered when the programme has been removed, along with
        /// an argument to indicate whether it has been removed due to a
        /// download refresh (to preserve view states, bounding box, etc).
        /// </summary>
        event Action<Programme, bool> OnProgrammeRemoved;


        //  Resource
        event Action<TELSANIA.Resources.ProgrammeResource> OnLocalResourceCreated;


        /// <summary>
        /// Local and general creation are raised as separate events, so subscribers pick the one
        /// they need.
        /// </summary>
        event Action<TELSANIA.Resources.ProgrammeResource> OnResourceCreated;


        event Action<TELSANIA.Resources.ProgrammeResource> OnResourceRemoved;


        event Action<TELSANIA.Resources.ProgrammeResource> OnResourceUpdated;


        //  Task

        event Action<ProgrammeTask> OnProgrammeTaskCreated;


        event Action<ProgrammeTask> OnProgrammeTaskEdited;


        event Action<ProgrammeTask> OnProgrammeTaskRenamed;


        /// <summary>
        /// Fires when a task is locked.
        /// </summary>
        event Action<ProgrammeTask> OnProgrammeTaskLocked;


        event Action<ProgrammeTask> OnProgrammeTaskRemoved;


        /// <summary>
        /// Change event fired when a ResourceTaskAssignment has been updated with
        /// key frames, to indicate to subscribing groups that they should redraw.
        /// </summary>
        event Action<ProgrammeTask, ResourceTaskAssignment> OnTaskResourceAssignedKeyFrames;


        /// <summary>
        /// Passes the full set of assignments given to the task.
        /// </summary>
        event Action<ProgrammeTask, HashSet<ResourceTaskAssignment>> OnTaskAssignedResources;


        /// <summary>
        /// Fires after the task's manual BIM links are replaced.
        /// </summary>
        event Action<ProgrammeTask> OnTaskAssignManualBimLinks;


        event Action<ProgrammeTask> OnTaskAssignSearchSetBimLinks;

        /// <summary>
        /// Fires only for edits made locally, separate from OnProgrammeTaskEdited.
        /// </summary>
        event Action<ProgrammeTask> OnTaskEditedLocally;

        /// <summary>
        /// Raises the key frame events again for one assignment, identified by its guid.
        /// </summary>
        void ReplayKeyframeEvents(string assignmentGuid);
    }
}
