/*
 * Re-evaluates the property search sets linked from tasks against each BIM and stores fresh link
 * data through the programme data controller. IDs given to RefreshSearchSetsOnLoad mark objects
 * whose refresh waits until they load; the load handler queues them and subscribes once to
 * AfterUpdateLists, so the refresh runs after the visibility lists update, then unsubscribes.
 * Objects whose sets now match nothing are collected across calls, and a single warning popup
 * lists them until the user presses OK. Callers can also ask the user first through a confirmation
 * popup, or check whether any links exist.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using Popups = IPopupFactory<IUserInputView>;

public interface ISearchSetController : IDisposable
{
    void AskToRefreshSearchSets(IEnumerable<IProjectObject> projectObjects, Action refreshAction);
    bool HasAnySearchSets(IEnumerable<IProjectObject> projectObjects);
    bool RefreshSearchSets(IEnumerable<IProjectObject> projectObjects);
    void RefreshSearchSetsOnLoad(ICollection<string> refreshOnLoadObjectIds);
}

public class SearchSetController : ISearchSetController
{
    public readonly ITaskVisibilityController TaskVisibilityController;
    public readonly IProjectObjectController ProjectObjectController;
    public readonly IProgrammeDataController ProgrammeDataController;
    public readonly IProjectObjectTaskLinks ProjectObjectTaskLinks;

    /// <summary>
    /// GUIDs awaiting a refresh when their object loads; an entry is removed whenever that object
    /// is refreshed, whether by load or by a direct call.
    /// </summary>
    private readonly HashSet<string> _refreshOnLoadObjectIds = new();
    /// <summary>
    /// The warning popup currently on screen, kept so a new warning replaces it instead of
    /// stacking.
    /// </summary>
    private IUserInputView _dialog = null;

    public SearchSetController(
        ITaskVisibilityController taskVisibilityController,
        IProjectObjectController projectObjectController,
        IProgrammeDataController programmeDataController,
        IProjectObjectTaskLinks projectObjectTaskLinks)
    {
        TaskVisibilityController = taskVisibilityController;
        ProjectObjectController = projectObjectController;
        ProgrammeDataController = programmeDataController;
        ProjectObjectTaskLinks = projectObjectTaskLinks;

        // Undone in Dispose; the AfterUpdateLists handler is attached only later, when a queued
        // object loads.
        ProjectObjectController.OnProjectObjectLoaded += OnProjectObjectLoaded;
    }

    /// <summary>
    /// Objects that loaded with a pending refresh, held until the next AfterUpdateLists event.
    /// </summary>
    private readonly List<IProjectObject> _delayedRefreshObjects = new();

    public void Dispose()
    {
        ProjectObjectController.OnProjectObjectLoaded -= OnProjectObjectLoaded;
        TaskVisibilityController.AfterUpdateLists -= DelayedRefreshPendingObjects;
        _delayedRefreshObjects.Clear();
    }

    private void OnProjectObjectLoaded(IProjectObject projectObject)
    {
        if (!_refreshOnLoadObjectIds.Contains(projectObject.Data.GUID))
        {
            return;
        }

        _delayedRefreshObjects.Add(projectObject);
        // Removing before adding keeps at most one subscription when several objects load before
        // the event fires; removing a handler that is not attached does nothing.
        TaskVisibilityController.AfterUpdateLists -= DelayedRefreshPendingObjects;
        TaskVisibilityController.AfterUpdateLists += DelayedRefreshPendingObjects; // Flushing needs to occur after IFC Visibility.
    }

    private void DelayedRefreshPendingObjects()
    {
        if (_delayedRefreshObjects.Count == 0)
        {
            return;
        }

        // Once the queue is refreshed and cleared, the handler detaches until another queued load
        // re-attaches it.
        RefreshSearchSets(_delayedRefreshObjects);
        _delayedRefreshObjects.Clear();
        TaskVisibilityController.AfterUpdateLists -= DelayedRefreshPendingObjects;
    }

    public void RefreshSearchSetsOnLoad(ICollection<string> refreshOnLoadObjectIds)
    {
        // Adds to the pending set; duplicates are ignored and earlier IDs stay.
        _refreshOnLoadObjectIds.UnionWith(refreshOnLoadObjectIds);
    }

    public void AskToRefreshSearchSets(IEnumerable<IProjectObject> projectObjects, Action refreshAction)
    {
        // Only objects with at least one linked search set are listed, with their link count, yet
        // the popup is shown even when none qualify.
        var sb = ObjectPool.AcquireStringBuilder();
        foreach (var projectObject in projectObjects)
        {
            if (ProjectObjectTaskLinks.HasAny<TaskSearchSetBimLinks>(projectObject, out var count))
            {
                sb.AppendLine($"- {projectObject.Data.ModelFileName.ExtensionlessVersionless} ({count} linked Search Sets)");
            }
        }

        var dialog = Popups.Create();
        dialog.Title = "Refresh Search Set Links? This operation cannot be undone.";
        dialog.AddMultiLineTextField("BIM(s) with linked Search Sets").Set(ObjectPool.ReleaseToString(sb));
        // The caller's action runs only from this confirm button; Cancel does nothing.
        dialog.AddButton("Refresh Links", refreshAction, false, false, true);
        dialog.AddCancelButton("Cancel", null);
    }

    public bool HasAnySearchSets(IEnumerable<IProjectObject> projectObjects)
    {
        foreach (var projectObject in projectObjects)
        {
            // Stops at the first object with any search-set link.
            if (ProjectObjectTaskLinks.HasAny<TaskSearchSetBimLinks>(projectObject))
            {
                return true;
            }
        }
        return false;
    }

    private bool RefreshSearchSets(IProjectObject projectObject, out bool hasAnyEmpty)
    {
        // The pending entry is dropped before the checks, so an object lacking a linker,
        // properties handler or links also stops being refreshed on load.
        _refreshOnLoadObjectIds.Remove(projectObject.Data.GUID);

        var modelLinker = projectObject.ModelLinker;
        var bimPropertiesHandler = projectObject.BimPropertiesHandler;

        // Returns false, with no empty warning, when the object can't be evaluated or yields no
        // enumerator for search-set links.
        if (modelLinker == null ||
            bimPropertiesHandler == null ||
            !ProjectObjectTaskLinks.TryGetEnumerator<TaskSearchSetBimLinks>(projectObject, out var enumerator))
        {
            hasAnyEmpty = false;
            return false;
        }

        hasAnyEmpty = false;
        while (enumerator.MoveNext())
        {
            var (task, searchSetBimLink) = enumerator.Current;

            // A null or empty match flags the object for the empty warning, but a link is still
            // written with whatever IDs result.
            var results = searchSetBimLink.PropertySearchSet.GetMatchingEntityIds(bimPropertiesHandler);
            if (results.IsNullOrEmpty())
                hasAnyEmpty = true;

            // Matching entity IDs are mapped to instance IDs and then to saved IDs, which become
            // the new link's content.
            var instanceIds = ObjectPool.AcquireSet<int>();
            modelLinker.EntityIdsToInstanceIds(results, instanceIds);

            var saveIds = modelLinker.GetSaveInstanceIds(instanceIds);

            // The new link keeps the old behaviour type and search set but takes the fresh saved
            // IDs and the object's current file name, and is assigned to the task by its unique
            // ID.
            var newSearchSetBimLink = new TaskSearchSetBimLinks(projectObject.Data.ModelFileName, searchSetBimLink.BehaviourType, saveIds, searchSetBimLink.PropertySearchSet);
            ProgrammeDataController.TaskAssignSearchSetBimLinks(task.UniqueId, newSearchSetBimLink);
        }
        return true;
    }

    public bool RefreshSearchSets(IEnumerable<IProjectObject> projectObjects)
    {
        var refreshed = false;
        var needsWarning = false;
        foreach (var projectObject in projectObjects)
        {
            // refreshed becomes true if any object had links to evaluate.
            if (RefreshSearchSets(projectObject, out var hasAnyEmpty))
            {
                refreshed = true;
                if (hasAnyEmpty)
                {
                    // Add returns false for objects already collected, so a warning shows only
                    // when a new object joins; refreshing A twice warns once, while A then B warns
                    // twice, the second popup listing both.
                    if (BimsWithEmptySearchSets.Add(projectObject))
                        needsWarning = true;
                }
            }
        }

        if (needsWarning)
            WarnAboutEmptySearchSets();

        return refreshed;
    }

    /// <summary>
    /// Accumulates across calls until the user presses OK on the warning.
    /// </summary>
    private readonly HashSet<IProjectObject> BimsWithEmptySearchSets = new();
    private void WarnAboutEmptySearchSets()
    {
        var sb = ObjectPool.AcquireStringBuilder();
        foreach (var projectObject in BimsWithEmptySearchSets)
        {
            // Objects destroyed since being collected are left out of the text but stay in the set
            // until OK.
            if (projectObject.IsNullOrDestroyed()) continue;
            sb.AppendLine("- " + projectObject.Data.ModelFileName.ExtensionlessVersionless);
        }

        // Hiding the previous popup first leaves one warning on screen, listing every object
        // collected so far.
        _dialog?.Hide();
        _dialog = null;
        _dialog = Popups.Create();
        _dialog.Title = "Some BIM Search Sets are now empty";
        _dialog.AddMultiLineTextField("BIM(s) with empty Search Sets").Set(ObjectPool.ReleaseToString(sb));
        _dialog.AddMultiLineTextField("See TSV Export for details").Set("Export the Search Sets to TSV to see which Search Sets are empty and edit them as needed.");
        // Pressing OK empties the set, so later empty results warn again.
        _dialog.AddCancelButton("OK", () => BimsWithEmptySearchSets.Clear());
    }
}
