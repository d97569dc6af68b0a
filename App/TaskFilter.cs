/*
 * Decides which programme tasks are shown and keeps the filtered task lists up to date. Each
 * setting is an eventful value, and a change to it raises OnFilterSettingsChanged. Two
 * TaskController instances listen to that event and rebuild the filtered cake and Gantt lists from
 * the full lists by calling Filter on each task. Bind and UnBind link the settings to those of
 * another filter. The nested Controller registers the filter with the shared TaskFilters list and
 * keeps CanPdsFilter and the PDS set list in line with programme events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;

public class TaskFilter : ITaskFilter
{
    private readonly TaskController AllCakeTasksController;
    private readonly TaskController AllGanttTasksController;

    private readonly ISceneFilterController SceneFilterController;
    private readonly ISceneViewState SceneViewState;

    public IReadOnlyEventfulList<ProgrammeTask> FilteredCakeTasks => _filteredCakeTasks;
    public IReadOnlyEventfulList<ProgrammeTask> AllCakeTasks       => AllCakeTasksController.AllTasks;
    private EventfulList<ProgrammeTask> _filteredCakeTasks        = new EventfulList<ProgrammeTask>();

    public IReadOnlyEventfulList<ProgrammeTask> FilteredGanttTasks => _filteredGanttTasks;
    public IReadOnlyEventfulList<ProgrammeTask> AllGanttTasks       => AllGanttTasksController.AllTasks;
    private EventfulList<ProgrammeTask> _filteredGanttTasks        = new EventfulList<ProgrammeTask>();

    /// <summary>
    /// Raised after any setting change, and after a scene filter change while the scene filter is
    /// synced. It starts as an empty delegate, so it can be invoked with no listeners.
    /// </summary>
    public event Action OnFilterSettingsChanged = delegate { };

    public EventfulValue<WordFilter>         TaskSearchFilter       { get; } = new EventfulValue<WordFilter>();
    public EventfulValue<WordFilter>         ResourceSearchFilter   { get; } = new EventfulValue<WordFilter>();
    public EventfulValue<ThreePhaseState>    ResourceTaskVisibility { get; } = new EventfulValue<ThreePhaseState>();
    public EventfulValue<ThreePhaseState>    WorkPackTaskVisibility { get; } = new EventfulValue<ThreePhaseState>();
    public EventfulValue<ThreePhaseState>    BimLinkTaskVisibility  { get; } = new EventfulValue<ThreePhaseState>();
    public EventfulValue<ThreePhaseState>    LeafTaskVisibility     { get; } = new EventfulValue<ThreePhaseState>();
    public EventfulValue<PdsFilterSetList>   PdsFilterSetList       { get; } = new EventfulValue<PdsFilterSetList>();
    public EventfulValue<bool>               CanPdsFilter { get; } = new EventfulValue<bool>();

    public TaskFilter(IProgrammeTasks programmeTasks, ISceneFilterController sceneFilterController, ISceneViewState sceneViewState)
    {
        SceneFilterController                 = sceneFilterController;
        SceneViewState                        = sceneViewState;
        // Scene filter edits pass through a check of SyncSceneFilter first, while toggling the
        // sync itself always raises the event.
        SceneFilterController.OnFilterChanged += HandleSceneFilterConditionsChanged;
        SceneViewState.SyncSceneFilter.OnValueChanged += InvokeOnFilterSettingsChanged;

        TaskSearchFilter.OnValueChanged       += InvokeOnFilterSettingsChanged;
        ResourceSearchFilter.OnValueChanged   += InvokeOnFilterSettingsChanged;
        ResourceTaskVisibility.OnValueChanged += InvokeOnFilterSettingsChanged;
        WorkPackTaskVisibility.OnValueChanged += InvokeOnFilterSettingsChanged;
        BimLinkTaskVisibility.OnValueChanged  += InvokeOnFilterSettingsChanged;
        LeafTaskVisibility.OnValueChanged     += InvokeOnFilterSettingsChanged;
        PdsFilterSetList.OnValueChanged       += InvokeOnFilterSettingsChanged;

        // The controllers are built last because each one rebuilds its list at once through
        // Filter, which reads the scene filter controller and the settings set up above. Only the
        // Gantt controller may keep parents that fail the filter.
        AllCakeTasksController  = new TaskController(this, programmeTasks.AllCakeTasks,  _filteredCakeTasks,  false);
        AllGanttTasksController = new TaskController(this, programmeTasks.AllGanttTasks, _filteredGanttTasks, true);
    }

    /// <summary>
    /// Detaches from the scene filter sources and stops both controllers from rebuilding.
    /// </summary>
    public void Dispose()
    {
        SceneFilterController.OnFilterChanged -= HandleSceneFilterConditionsChanged;
        SceneViewState.SyncSceneFilter.OnValueChanged -= InvokeOnFilterSettingsChanged;

        AllCakeTasksController.Dispose();
        AllGanttTasksController.Dispose();
    }

    private void HandleSceneFilterConditionsChanged()
    {
        // When sync is off, scene filter edits leave the task lists alone until another change
        // rebuilds them.
        if(SceneViewState.SyncSceneFilter)
            InvokeOnFilterSettingsChanged();
    }

   
   	private void InvokeOnFilterSettingsChanged() 
   		=> OnFilterSettingsChanged();

    /// <summary>
    /// Returns true only when the task passes every check in turn. The first failing check returns
    /// false and skips the rest. The scene filter check runs whatever the sync flag says.
    /// </summary>
    public bool Filter(ProgrammeTask task)
    {
        if(!global::PdsFilterSetList.Filter(PdsFilterSetList.Value, task))
            return false;

        if(!TaskSearchFilter.Value.Allows(task.Name, task.UniqueTaskId))
            return false;

        // Each visibility state is applied to a yes or no fact about the task: it has a work pack,
        // has resource assignments, has BIM links, or is not an imported WBS node.
        if(!WorkPackTaskVisibility.Value.Filter(task.WorkPack != null))
            return false;

        if(!ResourceTaskVisibility.Value.Filter(task.HasResourceAssignments))
            return false;

        if(!BimLinkTaskVisibility.Value.Filter(task.HasBimLinks))
            return false;

        if(!LeafTaskVisibility.Value.Filter(!task.IsImportedWBSNode))
            return false;

        if(!ResourceSearchFilter.Value.Allows(task))
            return false;

        if(!SceneFilterController.Allows(task))
            return false;

        return true;
    }

    /// <summary>
    /// Links each setting to the matching setting of the given filter, so a member can follow a
    /// leader. CanPdsFilter is not linked.
    /// </summary>
    public void Bind(ITaskFilter filter)
    {
        TaskSearchFilter      .Bind(filter.TaskSearchFilter);
        WorkPackTaskVisibility.Bind(filter.WorkPackTaskVisibility);
        ResourceTaskVisibility.Bind(filter.ResourceTaskVisibility);
        BimLinkTaskVisibility .Bind(filter.BimLinkTaskVisibility);
        LeafTaskVisibility    .Bind(filter.LeafTaskVisibility);
        ResourceSearchFilter  .Bind(filter.ResourceSearchFilter);
        PdsFilterSetList      .Bind(filter.PdsFilterSetList);
    }

    /// <summary>
    /// Reverses Bind for the same settings.
    /// </summary>
    public void UnBind(ITaskFilter filter)
    {
        TaskSearchFilter      .UnBind(filter.TaskSearchFilter);
        WorkPackTaskVisibility.UnBind(filter.WorkPackTaskVisibility);
        ResourceTaskVisibility.UnBind(filter.ResourceTaskVisibility);
        BimLinkTaskVisibility .UnBind(filter.BimLinkTaskVisibility);
        LeafTaskVisibility    .UnBind(filter.LeafTaskVisibility);
        ResourceSearchFilter  .UnBind(filter.ResourceSearchFilter);
        PdsFilterSetList      .UnBind(filter.PdsFilterSetList);
    }

    /// <summary>
    /// Registers the task filter with the shared TaskFilters list for its lifetime and keeps the
    /// PDS settings in line with the programme.
    /// </summary>
    public class Controller : IDisposable
    {
        public readonly TaskFilter TaskFilter;
        public readonly ITaskFilters TaskFilters;
        public readonly IProgrammeController ProgrammeController;
        public readonly IProgrammeDataEventController ProgrammeDataEventController;

        public Controller(TaskFilter taskFilter, ITaskFilters taskFilters, IProgrammeController programmeController, IProgrammeDataEventController programmeDataEventController)
        {
            TaskFilter = taskFilter;
            TaskFilters = taskFilters;
            ProgrammeController = programmeController;
            ProgrammeDataEventController = programmeDataEventController;
            TaskFilters.Add(TaskFilter);
            // A new programme uses the same handler as a PDS field change, so PDS availability is
            // set from the new programme's values.
            ProgrammeController.OnProgrammeCreated += OnProgrammePdsFieldsChanged;
            ProgrammeController.OnProgrammeRemoved += OnProgrammeRemoved;
            ProgrammeDataEventController.OnProgrammePdsFieldsChanged += OnProgrammePdsFieldsChanged;
        }

        public void Dispose()
        {
            TaskFilters.Remove(TaskFilter);
            ProgrammeController.OnProgrammeCreated -= OnProgrammePdsFieldsChanged;
            ProgrammeController.OnProgrammeRemoved -= OnProgrammeRemoved;
            ProgrammeDataEventController.OnProgrammePdsFieldsChanged -= OnProgrammePdsFieldsChanged;
        }

        /// <summary>
        /// Null PdsFilterValues make the lifted comparison false. A count of 3 enables PDS
        /// filtering, while 0 or null disables it.
        /// </summary>
        private void OnProgrammePdsFieldsChanged(Programme programme) 
            => TaskFilter.CanPdsFilter.Value = programme.PdsFilterValues?.Count > 0;

        private void OnProgrammeRemoved(Programme programme, bool isProgrammeRefresh) 
        {
            // Also clears the chosen set, so the next programme starts with no PDS set selected.
            TaskFilter.CanPdsFilter.Value     = false;
            TaskFilter.PdsFilterSetList.Value = null;
        }
    }

    /// <summary>
    /// Keeps one filtered list equal to the tasks of one full list that pass the filter, plus their
    /// parents, ordered by start date. It rebuilds the list whenever the settings, the full list or
    /// the relevant task data change.
    /// </summary>
    public class TaskController : IDisposable
    {
        public readonly TaskFilter TaskFilter;
        public readonly IReadOnlyEventfulList<ProgrammeTask> AllTasks;
        public readonly IEventfulList<ProgrammeTask> FilteredTasks;
        public readonly bool IgnoreParentVisibility;
        public readonly IProgrammeDataEventController ProgrammeDataEventController;


        public TaskController(TaskFilter taskFilter, IReadOnlyEventfulList<ProgrammeTask> allTasks, IEventfulList<ProgrammeTask> filteredTasks, bool ignoreParentVisibility)
        {
            TaskFilter             = taskFilter;
            AllTasks               = allTasks;
            FilteredTasks          = filteredTasks;
            IgnoreParentVisibility = ignoreParentVisibility;

            ProgrammeDataEventController = Injector.Resolve<IProgrammeDataEventController>();

            TaskFilter.OnFilterSettingsChanged += GatherAllFilteredTasks;
            AllTasks.OnCollectionModified      += GatherAllFilteredTasks;

            ProgrammeDataEventController.OnTaskAssignedResources      += OnTaskAssignedResources;
            ProgrammeDataEventController.OnTaskAssignManualBimLinks   += OnTaskAssignedLinks;
            ProgrammeDataEventController.OnTaskAssignSearchSetBimLinks += OnTaskAssignedLinks;

            // Fills the filtered list at once, since the events only cover later changes.
            GatherAllFilteredTasks();
        }

        public void Dispose()
        {
            TaskFilter.OnFilterSettingsChanged -= GatherAllFilteredTasks;
            AllTasks.OnCollectionModified      -= GatherAllFilteredTasks;

            ProgrammeDataEventController.OnTaskAssignedResources      -= OnTaskAssignedResources;
            ProgrammeDataEventController.OnTaskAssignManualBimLinks   -= OnTaskAssignedLinks;
            ProgrammeDataEventController.OnTaskAssignSearchSetBimLinks -= OnTaskAssignedLinks;
        }

        private void GatherAllFilteredTasks()
        {
            var includedTasks          = ObjectPool.AcquireSet<ProgrammeTask>();
            var tasks                  = ObjectPool.AcquireList<ProgrammeTask>(0);
            // With the flag set and the leaf setting Negative, parents of matching tasks are
            // listed even when they fail the filter. Otherwise a parent is listed only if it
            // passes the filter and belongs to the full list.
            bool ignoreParentVisibility = IgnoreParentVisibility && TaskFilter.LeafTaskVisibility.Value == ThreePhaseState.Negative;

            foreach(ProgrammeTask task in AllTasks)
            {
                if(!TaskFilter.Filter(task))
                    continue;

                // A task already reached as the parent of an earlier task is skipped, so no task
                // is listed twice.
                if(!includedTasks.Add(task))
                    continue;

                // Stopping at the first ancestor already seen is enough, because that ancestor's
                // own ancestors were handled when it was first added. With the chain A, B, C and
                // only C matching, the seen set becomes C, B, A, and B and A are listed only in
                // the ignore case.
                for(ProgrammeTask parentTask = task.ParentTask; parentTask != null; parentTask = parentTask.ParentTask)
                {
                    if(!includedTasks.Add(parentTask))
                        break;

                    // An ancestor rejected here still stays in the seen set, so it is not
                    // considered again later.
                    if(ignoreParentVisibility || TaskFilter.Filter(parentTask) && AllTasks.Contains(parentTask))
                        tasks.Add(parentTask);
                }

                // The task goes in after its parents, and the sort below sets the final order.
                tasks.Add(task);
            }

            tasks.Sort(StartDateComparer<ProgrammeTask>.Instance);
            
            FilteredTasks.SetContents(tasks);
            
            // The pooled collections go back only after SetContents has read the list.
            ObjectPool.Release(includedTasks);
            ObjectPool.Release(tasks);
        }

        private void OnTaskAssignedResources(ProgrammeTask task, HashSet<ResourceTaskAssignment> assignments)
        {
            // Resource changes trigger a rebuild only while the resource visibility is not Off or
            // a resource search is active.
            if(TaskFilter.ResourceTaskVisibility.Value != ThreePhaseState.Off || TaskFilter.ResourceSearchFilter.Value.IsActive)
                GatherAllFilteredTasks();
        }

        private void OnTaskAssignedLinks(ProgrammeTask task)
        {
            // BIM link changes trigger a rebuild only while the BIM link visibility is not Off.
            if(TaskFilter.BimLinkTaskVisibility.Value != ThreePhaseState.Off)
                GatherAllFilteredTasks();
        }
    }
}
