/*
 * Decides which BIM model instances stay visible under the scene filter and which programme tasks
 * the timeline shows. Nothing runs until every project object has loaded. After that, each change
 * to task links or loaded objects rebuilds a per-instance table of linked tasks, works out date
 * conflicts between tasks that share an instance, and refreshes visibility. A visibility refresh
 * first applies the scene filter to the models and collects the tasks that still have a visible
 * linked instance. It then fills the timeline task set according to the timeline filter mode, and
 * Allows reads that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;
using Zenject;
using Debug = UnityEngine.Debug;

public class SceneFilterController : ISceneFilterController, IDisposable
{
    /// <summary>
    /// Priority passed with every Hide, UnHide and SetInstancesShown call made here.
    /// </summary>
    public const int MaskPriority = 1500;
    
    private readonly ISceneViewState SceneViewState;
    private readonly ISceneFilterSettings SceneFilterSettings;
    private readonly IProjectObjectManager ProjectObjectManager;
    private readonly IProjectObjectController ProjectObjectController;
    private readonly ILinkedTasks LinkedTasks;
    private readonly ISubSelection SubSelection;
    
    /// <summary>
    /// For each project object that some task links to, maps every instance index from 0 to
    /// InstanceCount - 1 to its link record. Objects no task links to have no entry, and
    /// ApplyVisibilityChanges uses that to tell fully unlinked models apart.
    /// </summary>
    private readonly Dictionary<IProjectObject, Dictionary<int, ElementLink>> InstanceElementLinks = new();
    /// <summary>
    /// Set that Allows consults. OnFilterChanged forwards its modification event, so changing this
    /// set is what tells listeners to re-query Allows.
    /// </summary>
    private readonly EventfulHashSet<ProgrammeTask> TimelineModeFilteredTasks = new();
    /// <summary>
    /// Tasks with at least one linked instance left turned on by the last scene filter pass. It is
    /// empty while scene filter mode is off.
    /// </summary>
    public EventfulList<ProgrammeTask> SceneFilteredTasks { get; } = new();
    /// <summary>
    /// True when the last BIM-selection refresh had a non-empty selection. It lets the refresh
    /// raise the change event once when the selection empties.
    /// </summary>
    private bool _hasSelectedObjects;
    
    public event System.Action OnFilterChanged
    {
        add => TimelineModeFilteredTasks.OnCollectionModified += value;
        remove => TimelineModeFilteredTasks.OnCollectionModified -= value;
    }

    public SceneFilterController(
        ISceneViewState sceneViewState,
        ISceneFilterSettings sceneFilterSettings,
        IProjectObjectManager projectObjectManager,
        IProjectObjectController projectObjectController,
        ILinkedTasks linkedTasks,
        ISubSelection subSelection)
    {
        SceneViewState = sceneViewState;
        SceneFilterSettings = sceneFilterSettings;
        ProjectObjectManager = projectObjectManager;
        ProjectObjectController = projectObjectController;
        LinkedTasks = linkedTasks;
        SubSelection = subSelection;

        //SubSelection is populated when all BimInstances are loaded, so we need to wait for that before checking TaskLinks
        ProjectObjectController.AllProjectObjectsLoaded.InvokeAndRegisterOnValueChanged (HandleAllProjectObjectsLoaded);
    }
    
    private void HandleAllProjectObjectsLoaded()
    {
        // Returns while loading is still going on, so the subscriptions below are made only once,
        // on the first true value.
        if(ProjectObjectController.AllProjectObjectsLoaded.Value == false)
            return;
        
        ProjectObjectController.AllProjectObjectsLoaded.OnValueChanged -= HandleAllProjectObjectsLoaded;
        ProjectObjectController.OnProjectObjectLoaded += HandleProjectObjectChanged;
        ProjectObjectController.OnProjectObjectRemoved += HandleProjectObjectRemoved;
        
        SceneFilterSettings.OnConditionsChanged += RefreshBimLinksVisibility;
        SceneViewState.SceneFilterModeActive.OnValueChanged += RefreshBimLinksVisibility;
        SceneViewState.TimelineFilterMode.OnValueChanged += RefreshBimLinksVisibility;
        
        SubSelection.OnSubSelectionChanged.OnDelayedEvent += OnSubSelectionChanged;
        SubSelection.Targets.OnCollectionModified += OnBIMSelectionChanged;
        LinkedTasks.OnCollectionModified += HandleLinkedTasksChanged;
        
        // Builds the link table for the first time, because link changes made before this point
        // were not observed.
        HandleLinkedTasksChanged();
    }
    
    public void Dispose()
    {
        ProjectObjectController.AllProjectObjectsLoaded.OnValueChanged -= HandleAllProjectObjectsLoaded;
        ProjectObjectController.OnProjectObjectLoaded -= HandleProjectObjectChanged;
        ProjectObjectController.OnProjectObjectRemoved -= HandleProjectObjectRemoved;
        
        SceneFilterSettings.OnConditionsChanged -= RefreshBimLinksVisibility;
        SceneViewState.SceneFilterModeActive.OnValueChanged -= RefreshBimLinksVisibility;
        SceneViewState.TimelineFilterMode.OnValueChanged -= RefreshBimLinksVisibility;
        
        SubSelection.OnSubSelectionChanged.OnDelayedEvent -= OnSubSelectionChanged;
        SubSelection.Targets.OnCollectionModified -= OnBIMSelectionChanged;
        LinkedTasks.OnCollectionModified -= HandleLinkedTasksChanged;
    }

    public bool Allows(ProgrammeTask task)
    {
        // In SceneFilter mode every task passes while SyncSceneFilter is off. In BIMSelection mode
        // every task passes while nothing is selected.
        return SceneViewState.TimelineFilterMode.Value switch
        {
            TimelineFilterMode.ShowAll => true,
            TimelineFilterMode.SceneFilter => !SceneViewState.SyncSceneFilter.Value || TimelineModeFilteredTasks.Contains(task),
            TimelineFilterMode.BIMSelection => SubSelection.Targets.Count == 0 || TimelineModeFilteredTasks.Contains(task),
            _ => true
        };
    }

    private void HandleProjectObjectChanged(IProjectObject _)
    {
        HandleLinkedTasksChanged();
    }

    /// <summary>
    /// Told before the manager drops the object, so a rebuild would still find it: its links are
    /// dropped instead.
    /// </summary>
    private void HandleProjectObjectRemoved(IProjectObject projectObject)
    {
        InstanceElementLinks.Remove(projectObject);
        RefreshBimLinksVisibility();
    }

    private void HandleLinkedTasksChanged()
    {
        // The table is rebuilt from scratch, so conflict groups from earlier builds are not
        // carried over.
        InstanceElementLinks.Clear();

        GatherProjectObjectElementLinksCount();
        // Must run after the gather step, because conflicts are computed from the per-instance
        // task lists it fills.
        GenerateConflicts();
        RefreshBimLinksVisibility();
    }

    private void OnSubSelectionChanged(ObjectSubSelection subSelection)
    {
        OnBIMSelectionChanged();
    }

    private void OnBIMSelectionChanged()
    {
        // A selection change only matters in BIMSelection mode. The refresh is handed to
        // DelayCall.AddUnique instead of being called directly.
        if (SceneViewState.TimelineFilterMode.Value == TimelineFilterMode.BIMSelection)
        {
            DelayCall.AddUnique(RefreshBimLinksVisibility);
        }
    }

    private void RefreshBimLinksVisibility()
    {
        // Runs first because the SceneFilter timeline case below copies SceneFilteredTasks, which
        // this step fills or clears.
        if (SceneViewState.SceneFilterModeActive.Value)
        {
            RefreshSceneFilterBimLinksVisibility();
        }
        else
        {
            SceneFilteredTasks.Clear();
            UnHideModels();
        }

        switch (SceneViewState.TimelineFilterMode.Value)
        {
            case TimelineFilterMode.ShowAll:
                TimelineModeFilteredTasks.Clear();
                break;
            case TimelineFilterMode.SceneFilter:
                TimelineModeFilteredTasks.SetContents(SceneFilteredTasks);
                break;
            case TimelineFilterMode.BIMSelection:
                RefreshSelectionBimLinksVisibility();
                break;
        }
    }

    private void RefreshSceneFilterBimLinksVisibility()
    {
        // The pooled dictionary only lives for this pass and goes back to the pool once the
        // filtered task list has been built.
        Dictionary<IProjectObject, List<int>> shownInstances = ObjectPool.AcquireDictionary<IProjectObject, List<int>>();
        FilterProjectObjectElements(shownInstances);
        ApplyVisibilityChanges(shownInstances);
        GenerateFilteredTasksList();
        ObjectPool.Release(shownInstances);
    }
    
    private void RefreshSelectionBimLinksVisibility()
    {
        if(SubSelection.Targets.Count == 0)
        {
            // Only the change from a selection to no selection does anything. If the set is
            // already empty, Clear would change nothing, so the event is raised by hand: Allows
            // has switched to passing every task, and listeners must re-query it.
            if(_hasSelectedObjects)
            {
                _hasSelectedObjects = false;
                if(TimelineModeFilteredTasks.Count > 0)
                {
                    TimelineModeFilteredTasks.Clear();
                }
                else
                {
                    TimelineModeFilteredTasks.InvokeCollectionModified();
                }
            }
            return;
        }

        List<ProgrammeTask> filteredTasks = ObjectPool.AcquireList<ProgrammeTask>(0);
        foreach (var task in LinkedTasks)
        {
            foreach (var link in task.BimLinks)
            {
                if(!ProjectObjectManager.TryFindProjectObject(link.ManagedModelName, out var bimInstance))
                    continue;

                if(SubSelection.Targets.Contains(bimInstance) == false)
                    continue;

                // With no sub-selection, or one with no selected ids, the whole model counts as
                // selected, so any link to it matches.
                if(SubSelection.TryGet(bimInstance, out var subObject) == false || subObject.SelectedIds.Count == 0)
                {
                    filteredTasks.Add(task);
                    continue;
                }

                // Otherwise the task matches only when one of its linked instances is among the
                // recursively selected instance ids.
                var selectionInstanceIDs = subObject.RecursivelySelectedInstanceIDSet;
                var linkInstanceIDs = link.GetLinkedInstances(bimInstance);
                if (selectionInstanceIDs.Overlaps(linkInstanceIDs))
                {
                    filteredTasks.Add(task);
                }
            }
        }

        // A task can be added once per matching link; the hash set keeps one copy. If SetContents
        // returns false and the previous refresh had no selection, the event is still raised. Take
        // an empty set and a new selection that matches no tasks: the contents stay empty, but
        // Allows moves from passing everything to rejecting everything.
        if(TimelineModeFilteredTasks.SetContents(filteredTasks) == false && _hasSelectedObjects == false)
            TimelineModeFilteredTasks.InvokeCollectionModified();
        
        _hasSelectedObjects = true;
        
        ObjectPool.Release(filteredTasks);
    }

    private void UnHideModels()
    {
        foreach (IProjectObject bimModel in ProjectObjectManager.BimInstances)
        {
            bimModel.ModelLinker.UnHide(MaskPriority);
        }
    }

    private void GatherProjectObjectElementLinksCount()
    {
        foreach (ProgrammeTask task in LinkedTasks)
        {
            foreach (TaskBimLinks bimLink in task.BimLinks)
            {
                if(ProjectObjectManager.TryFindProjectObject(bimLink.ManagedModelName, out IProjectObject projectObject) == false)
                    continue;

                if (InstanceElementLinks.TryGetValue(projectObject, out Dictionary<int, ElementLink> instanceLinks) == false)
                {
                    // Creates a record for every instance of the model, not only the linked ones,
                    // so unlinked instances take part in the filter with Count 0.
                    instanceLinks = new Dictionary<int, ElementLink>(projectObject.ModelLinker.InstanceCount);
                    for (int i = 0; i < projectObject.ModelLinker.InstanceCount; i++)
                    {
                        instanceLinks[i] = new ElementLink() { Count = 0 };
                    }
                    InstanceElementLinks[projectObject] = instanceLinks;
                }

                var linkedInstances = bimLink.GetLinkedInstances(projectObject);
                if (!linkedInstances.IsNullOrEmpty())
                {
                    for (int i = 0; i < linkedInstances.Count; i++)
                    {
                        // Linked instance ids are used as keys into the 0..InstanceCount-1 range
                        // created above. An id outside that range throws.
                        instanceLinks[linkedInstances[i]].Count++;
                        instanceLinks[linkedInstances[i]].LinkedTask.InsertByStartDate(task);
                    }
                }
            }
        }
    }

    private void GenerateConflicts()
    {
        // Conflict groups are merged only within one project object. newConflictGroups is pooled
        // scratch; the groups themselves live on through each ElementLink's ConflictGroups.
        foreach ((IProjectObject _, Dictionary<int, ElementLink> instancesMap) in InstanceElementLinks)
        {
            HashSet<TaskElementConflictGroup> newConflictGroups = ObjectPool.AcquireSet<TaskElementConflictGroup>();
            foreach ((int linkedInstanceId, ElementLink linkedInstance) in instancesMap)
            {
                // if a single instance has more than one linked task we need to check for conflicts
                if (linkedInstance.LinkedTask.Count <= 1)
                    continue;

                // For each task on the instance, collects the other tasks on that instance whose
                // dates overlap it.
                for (int i = 0; i < linkedInstance.LinkedTask.Count; i++)
                {
                    ProgrammeTask linkedTask = linkedInstance.LinkedTask[i];
                    HashSet<ProgrammeTask> overlappingTasks = ObjectPool.AcquireSet<ProgrammeTask>();
                    foreach (ProgrammeTask task in linkedInstance.LinkedTask)
                    {
                        if (task == linkedTask)
                            continue;

                        if (task.DoDatesOverlap(linkedTask))
                        {
                            overlappingTasks.Add(task);
                        }
                    }

                    if (overlappingTasks.IsNullOrEmpty())
                    {
                        ObjectPool.Release(overlappingTasks);
                        continue;
                    }

                    overlappingTasks.Add(linkedTask);
                    // The common window runs from the latest start to the earliest finish of the
                    // set. It reads StartDateTime.Value and FinishDateTime.Value, so tasks here
                    // need both dates. Example: A 1–10, B 3–5 and C 7–9. For A the set is {A,B,C},
                    // giving a start of 7 and an end of 5, so there is no common window and it is
                    // skipped. For B the set is {A,B}, giving the window 3–5, which becomes a
                    // group.
                    DateTime conflictStart = overlappingTasks.Max(t => t.StartDateTime.Value);
                    DateTime conflictEnd = overlappingTasks.Min(t => t.FinishDateTime.Value);
                    if (conflictStart >= conflictEnd)
                    {
                        ObjectPool.Release(overlappingTasks);
                        continue;
                    }
                    
                    // merge the new conflict group with the existing one if they are the same
                    var newConflictGroup = newConflictGroups.FirstOrDefault(group => group.TaskLinkedElements.SetEquals(overlappingTasks));
                    if (newConflictGroup == null)
                    {
                        newConflictGroup = new TaskElementConflictGroup()
                        {
                            ConflictStart = conflictStart,
                            ConflictEnd = conflictEnd,
                        };
                        newConflictGroup.TaskLinkedElements.UnionWith(overlappingTasks);
                        newConflictGroups.Add(newConflictGroup);
                    }
                    else
                    {
                        // The new conflict is part of a previously found conflict, so we expand it to cover both
                        newConflictGroup.ConflictStart = new[] { newConflictGroup.ConflictStart, conflictStart }.Min();
                        newConflictGroup.ConflictEnd = new[] { newConflictGroup.ConflictEnd, conflictEnd }.Max();
                    }

                    newConflictGroup.InstanceIds.Add(linkedInstanceId);
                    // ConflictGroups is a hash set, so finding the same group again from another
                    // task on this instance adds nothing.
                    linkedInstance.ConflictGroups.Add(newConflictGroup);
                    ObjectPool.Release(overlappingTasks);
                }
            }
            ObjectPool.Release(newConflictGroups);
        }
    }

    private void FilterProjectObjectElements(Dictionary<IProjectObject, List<int>> shownInstances)
    {
        bool unlinkedElements = SceneFilterSettings.UnlinkedElements.Value;
        // With unlinked elements on, the count condition becomes "equal to 0", so only instances
        // with no linked task match. The conflict state filter still applies, and an unlinked
        // instance has no conflicts.
        Deets.Condition condition = unlinkedElements ? Deets.Condition.Equal : SceneFilterSettings.Condition.Value;
        int conditionValue = unlinkedElements ? 0 : SceneFilterSettings.ConditionValue.Value;
        ElementConflictState conflictState = SceneFilterSettings.ElementConflictState.Value;
        Func<ElementLink, bool> conditionMatch = CreateMatchPredicate(condition, conditionValue, conflictState);
        foreach ((IProjectObject projectObject, Dictionary<int, ElementLink> instanceLinks) in InstanceElementLinks)
        {
            // Every object in the link table gets a list, even an empty one, so
            // ApplyVisibilityChanges can tell "linked but nothing matched" from "never linked".
            if (shownInstances.TryGetValue(projectObject, out List<int> list) == false)
            {
                list = new List<int>();
                shownInstances[projectObject] = list; 
            }

            foreach ((int key, ElementLink element) in instanceLinks)
            {
                if (conditionMatch(element) == false)
                    continue;

                list.Add(key);
            }
        }
    }

    private static Func<ElementLink, bool> CreateMatchPredicate(Deets.Condition condition, int conditionValue, ElementConflictState conflictState)
    {
        // An unknown condition matches nothing. Example: the default GreaterThan with value 0
        // matches instances linked to at least one task.
        Func<int, bool> conditionMatch = condition switch
        {
            Deets.Condition.Equal => (c) => c == conditionValue,
            Deets.Condition.GreaterThan => (c) => c > conditionValue,
            Deets.Condition.LessThan => (c) => c < conditionValue,
            Deets.Condition.GreaterThanOrEqual => (c) => c >= conditionValue,
            Deets.Condition.LessThanOrEqual => (c) => c <= conditionValue,
            _ => (_) => false
        };

        return element =>
        {
            if (conditionMatch(element.Count) == false)
                return false;

            return conflictState switch
            {
                ElementConflictState.Conflicting => element.HasConflict,
                ElementConflictState.NotConflicting => element.HasConflict == false,
                _ => true
            };
        };
    }

    private void ApplyVisibilityChanges(Dictionary<IProjectObject, List<int>> shownInstances)
    {
        bool showUnlinked = SceneFilterSettings.UnlinkedElements.Value;
        foreach (IProjectObject bimModel in ProjectObjectManager.BimInstances)
        {
            // Models with matching instances show just those instances. A model no task links to
            // is shown whole when unlinked elements are on. Every other model is hidden, including
            // a linked model whose list came back empty. Example: with unlinked elements on, a
            // never-linked model is unhidden, while a linked model with no zero-count instances is
            // hidden.
            if (shownInstances.TryGetValue(bimModel, out List<int> instances) && !instances.IsNullOrEmpty())
            {
                bimModel.ModelLinker.SetInstancesShown(MaskPriority, instances);
            }
            else if (showUnlinked && shownInstances.ContainsKey(bimModel) == false)
            {
                bimModel.ModelLinker.UnHide(MaskPriority);
            }
            else
            {
                bimModel.ModelLinker.Hide(MaskPriority);
            }
        }
    }

    private void GenerateFilteredTasksList()
    {
        // Caches GetOnInstances per project object for this pass, since many tasks link into the
        // same model. It reads the visibility ApplyVisibilityChanges has just set, so it must run
        // after it.
        Dictionary<IProjectObject, IReadOnlyList<int>> onCache = ObjectPool.AcquireDictionary<IProjectObject, IReadOnlyList<int>>();
        List<ProgrammeTask> filteredTasks = ObjectPool.AcquireList<ProgrammeTask>(0);

        foreach (ProgrammeTask task in LinkedTasks)
        {
            bool alreadyAdded = false;

            foreach (TaskBimLinks link in task.BimLinks)
            {
                // Stops checking a task's remaining links once one visible instance has been
                // found, so each task is listed at most once.
                if (alreadyAdded)
                    break;
                
                if (ProjectObjectManager.TryFindProjectObject(link.ManagedModelName, out IProjectObject projectObject) == false)
                    continue;
                
                if (onCache.TryGetValue(projectObject, out var onInstances) == false)
                {
                    onInstances = projectObject.ModelLinker.GetOnInstances();
                    onCache[projectObject] = onInstances;
                }

                if (onInstances.IsNullOrEmpty())
                    continue;
                
                var linkedInstances = link.GetLinkedInstances(projectObject);
                if (linkedInstances.IsNullOrEmpty())
                    continue;
                
                foreach (int instance in linkedInstances)
                {
                    if (onInstances.Contains(instance) == false)
                        continue;
                    
                    filteredTasks.Add(task);
                    alreadyAdded = true;
                    break;
                }
            }
        }
        
        SceneFilteredTasks.SetContents(filteredTasks);
        ObjectPool.Release(filteredTasks);
        ObjectPool.Release(onCache);
    }

    public HashSet<TaskElementConflictGroup> GetConflictsForElements(IProjectObject projectObject, IEventfulHashSet<int> instanceIds)
    {
        // Returns null for an empty id set, an object not in the link table, or any id that has no
        // record.
        if (instanceIds.IsNullOrEmpty())
            return null;
        
        if (InstanceElementLinks.TryGetValue(projectObject, out Dictionary<int, ElementLink> instanceLinks) == false)
            return null;
        
        HashSet<TaskElementConflictGroup> conflictGroups = null;
        // Intersects the conflict groups of all given instances, so the result holds only groups
        // shared by every one. Example: instance 3 in {G1,G2} and instance 7 in {G2} give {G2}.
        // The result is a new set, so changing it leaves the records untouched.
        foreach (int instanceId in instanceIds)
        {
            if (instanceLinks.TryGetValue(instanceId, out ElementLink de) == false)
                return null;

            if (conflictGroups == null)
                conflictGroups = new HashSet<TaskElementConflictGroup>(de.ConflictGroups);
            else
                conflictGroups.IntersectWith(de.ConflictGroups);
        }

        return conflictGroups;
    }

    /// <summary>
    /// Per-instance record: Count is incremented once for each time a task link lists this
    /// instance, LinkedTask holds those tasks, and ConflictGroups holds the date conflicts found
    /// among them.
    /// </summary>
    private class ElementLink
    {
        public int Count { get; set; }
        public List<ProgrammeTask> LinkedTask { get; } = new();
        public HashSet<TaskElementConflictGroup> ConflictGroups { get; } = new();
        public bool HasConflict => ConflictGroups.IsNullOrEmpty() == false;
    }
}
