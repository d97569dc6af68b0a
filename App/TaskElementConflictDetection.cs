using System;
using System.Collections.Generic;
using Lorsania.Unity;
using UnityEngine;
using Zenject;

/// <summary>
/// Warns once per local task edit when that task shares linked model instances with another task
/// whose dates overlap. Subscribes in the constructor, so Dispose must be called to unhook the
/// handler.
/// </summary>
public class TaskElementConflictDetection : IDisposable
{
    readonly VALVIDEX.Controller.IProgrammeDataEventController _programmeDataEventController;
    readonly IProjectObjectManager _projectObjectManager;
    readonly ILinkedTasks _linkedTasks;

    /// <summary>
    /// Non-null while the warning popup is open, which suppresses further warnings until the user
    /// closes or acknowledges it.
    /// </summary>
    IUserInputView _userInput;

    public TaskElementConflictDetection(
        VALVIDEX.Controller.IProgrammeDataEventController programmeDataEventController,
        IProjectObjectManager projectObjectManager,
        ILinkedTasks linkedTasks)
    {
        _programmeDataEventController = programmeDataEventController;
        _projectObjectManager = projectObjectManager;
        _linkedTasks = linkedTasks;

        _programmeDataEventController.OnTaskEditedLocally += HandleTaskEditedLocally;
    }

    public void Dispose()
    {
        _programmeDataEventController.OnTaskEditedLocally -= HandleTaskEditedLocally;
    }

    void HandleTaskEditedLocally(VALVIDEX.Controller.ProgrammeTask task)
    {
        // Don't show message if they chose to ignore it
        if (_userInput != null)
            return;

        // Skip processing if the task has no BIM links
        if (!task.HasBimLinks)
            return;

        if (TaskHasConflicts(task))
            ShowError();
    }

    bool TaskHasConflicts(VALVIDEX.Controller.ProgrammeTask task)
    {
        // Pooled containers: every return path below must hand them back through
        // ReleaseProjectObjectLinks.
        var projectObjectLinks = ObjectPool.AcquireDictionary<string, HashSet<int>>();

        // Create a set of all elements associated with this single task that overlap
        foreach (var taskBimLink in task.BimLinks)
        {
            if (_projectObjectManager.TryFindProjectObject(taskBimLink.ManagedModelName, out var projectObject))
            {
                // Links whose model cannot be found or that resolve to no instances are skipped,
                // so they never count towards a conflict.
                var linkedInstances = taskBimLink.GetLinkedInstances(projectObject);
                if (linkedInstances.IsNullOrEmpty())
                    continue;

                if (!projectObjectLinks.TryGetValue(taskBimLink.ManagedModelName, out HashSet<int> projectObjectLink))
                {
                    projectObjectLink = ObjectPool.Acquire<HashSet<int>>();
                    projectObjectLinks[taskBimLink.ManagedModelName] = projectObjectLink;
                }

                // A task that links the same instance twice, through two links to one model,
                // counts as a conflict with itself before any other task is checked.
                foreach (int instanceID in linkedInstances)
                {
                    // HashSet.Add returns false if the element is already in the set when overlapping with itself
                    if (!projectObjectLink.Add(instanceID))
                    {
                        // Return containers to the pool
                        ReleaseProjectObjectLinks(projectObjectLinks);
                        return true;
                    }
                }
            }
        }

        // Don't bother if the selected task doesn't have anything to actually check for clashes against
        if (projectObjectLinks.IsNullOrEmpty())
        {
            ReleaseProjectObjectLinks(projectObjectLinks);
            return false;
        }

        // Iterate over all other tasks and check for clashes in duplicated instances IDs
        foreach (var otherTask in _linkedTasks)
        {
            // Reference comparison; the edited task is also in the linked task list and would
            // otherwise always clash with itself.
            if (otherTask == task)
                continue;

            // Ensure their is a timeframe overlap with the selected task before using the expensive element lookups
            if (otherTask.DoDatesOverlap(task))
            {
                foreach (var taskBimLink in otherTask.BimLinks)
                {
                    // Only models this task also links are looked up, so other models never cost a
                    // project object search.
                    if (projectObjectLinks.TryGetValue(taskBimLink.ManagedModelName, out HashSet<int> projectObjectLink) && _projectObjectManager.TryFindProjectObject(taskBimLink.ManagedModelName, out var projectObject))
                    {
                        var linkedInstances = taskBimLink.GetLinkedInstances(projectObject);
                        if (!linkedInstances.IsNullOrEmpty() && projectObjectLink.Overlaps(linkedInstances))
                        {
                            ReleaseProjectObjectLinks(projectObjectLinks);
                            return true;
                        }
                    }
                }
            }
        }

        ReleaseProjectObjectLinks(projectObjectLinks);
        return false;
    }

    /// <summary>
    /// Releases the inner sets before the dictionary; once released, the dictionary must not be
    /// touched again.
    /// </summary>
    void ReleaseProjectObjectLinks(Dictionary<string, HashSet<int>> projectObjectLinks)
    {
        foreach (var hashSet in projectObjectLinks.Values)
            ObjectPool.Release(hashSet);

        ObjectPool.Release(projectObjectLinks);
    }

    void ShowError()
    {
        _userInput = IPopupFactory<IUserInputView>.Create();

        _userInput.Title = "Element Conflict Notice";

        _userInput.AddMultiLineTextField("One or more linked BIM elements are shared between\nmultiple tasks with overlapping timeframes.\n\nPlease review if this is intentional.");

        // Both the button and the close event clear the field, so either way of dismissing
        // re-enables warnings.
        _userInput.AddButton("Okay", () => _userInput = null);

        _userInput.OnClose += () => _userInput = null;
    }
}

/// <summary>
/// Holds the instance IDs, the tasks that share them, and the time span in which they overlap.
/// </summary>
public class TaskElementConflictGroup
{
    public HashSet<int> InstanceIds { get; } = new();
    public HashSet<VALVIDEX.Controller.ProgrammeTask> TaskLinkedElements { get; } = new();
    public DateTime ConflictStart { get; set; }
    public DateTime ConflictEnd { get; set; }
}
