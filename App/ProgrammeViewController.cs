/*
 * Builds a tree of ProgrammeNode objects that mirrors the current programme's calendars, resources
 * and tasks, and hands it to IProgrammeView. Two pairs of dictionaries map task and resource
 * unique ids to their nodes and back. Data events (task edits, renames, creation, removal,
 * exclusion changes) use them to find the node to patch, and view events (expand, visibility,
 * select, rename) use them to find the programme object to act on. Inclusion changes and renames
 * from the view are sent to IProgrammeDataController as new data rather than applied to nodes
 * here. Every handler subscribed in the constructor is unsubscribed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VALVIDEX.Controller;
using TELSANIA.Resources;

public class ProgrammeViewController : IDisposable
{
    public const string Calendars = "Calendars";
    public const string Resources = "Resources";
    public const string Tasks = "Tasks";
    /// <summary>
    /// Label of the container node under Tasks that holds root tasks created by LorsaniaBuilder,
    /// kept apart from the file's own root tasks.
    /// </summary>
    public const string LorsaniaCreatedTasks = "LorsaniaBuilder Created Root Tasks";

    /// <summary>
    /// Two-way index between a task's UniqueId and its node. AddTaskNode writes both maps and
    /// ClearView empties both, so they stay in step; Add throws if the same id is registered twice.
    /// </summary>
    readonly Dictionary<int, ProgrammeNode> TaskNodes = new Dictionary<int, ProgrammeNode>();
    readonly Dictionary<ProgrammeNode, int> NodeTasks = new Dictionary<ProgrammeNode, int>();
    /// <summary>
    /// The same two-way index for resources, filled by AddResourceNode.
    /// </summary>
    readonly Dictionary<int, ProgrammeNode> ResourceNodes = new Dictionary<int, ProgrammeNode>();
    readonly Dictionary<ProgrammeNode, int> NodeResources = new Dictionary<ProgrammeNode, int>();

    /// <summary>
    /// _fileRoot is the top node passed to SetRootNode. _taskRoot and _tbCreatedTasksRoot are kept
    /// so later task events can find their parents. All three are null until OnProgrammeCreate
    /// runs, and ClearView sets only _fileRoot back to null.
    /// </summary>
    ProgrammeParentNode _fileRoot;
    ProgrammeParentNode _taskRoot;
    ProgrammeParentNode _tbCreatedTasksRoot;

    public readonly IProgrammeDataController ProgrammeDataController;
    public readonly IProgrammeDataEventController ProgrammeDataEventController;
    public readonly IProgrammeController ProgrammeController;
    public readonly IProgrammeView ProgrammeView;
    public readonly IActiveTask ActiveTask;
    public readonly IModifierKeys ModifierKeys;

    /// <summary>
    /// For example, 42 gives "ID: 42".
    /// </summary>
    public static string Id(int uniqueId)
    {
        return $"ID: {uniqueId}";
    }

    Programme CurrentProgramme
    {
        get
        {
            return ProgrammeDataEventController.CurrentProgramme;
        }
    }

    /// <summary>
    /// DateTime.MinValue marks an unset bound, so if either bound is unset the result is an empty
    /// string. Otherwise both dates use the current culture's short-date "d" format, joined by " to
    /// ".
    /// </summary>
    public static string DateRange(DateTime start, DateTime end)
    {
        if (start == DateTime.MinValue || end == DateTime.MinValue)
        {
            return "";
        }

        return $"{start:d} to {end:d}";
    }

    /// <summary>
    /// Subscribes first and then, if a programme is already loaded, builds the tree at once with
    /// the same three calls that Rebuild makes. The programme is read here from
    /// ProgrammeDataController, while the CurrentProgramme property reads the event controller.
    /// </summary>
    public ProgrammeViewController(IProgrammeDataController programmeDataController, IProgrammeDataEventController programmeDataEventController, IProgrammeController programmeController, IProgrammeView programmeView, IActiveTask activeTask, IModifierKeys modifierKeys)
    {
        this.ProgrammeDataController = programmeDataController;
        this.ProgrammeDataEventController = programmeDataEventController;
        this.ProgrammeController = programmeController;
        this.ProgrammeView = programmeView;
        this.ActiveTask = activeTask;
        this.ModifierKeys = modifierKeys;

        ProgrammeDataEventController.OnProgrammeCreated += OnProgrammeCreate;
        ProgrammeDataEventController.OnProgrammeRemoved += OnProgrammeRemove;
        ProgrammeDataEventController.OnProgrammeTaskEdited += OnProgrammeTaskEdited;
        ProgrammeDataEventController.OnProgrammeTaskRenamed += OnProgrammeTaskRenamed;
        ProgrammeDataEventController.OnProgrammeTaskCreated += OnProgrammeTaskCreated;
        ProgrammeDataEventController.OnProgrammeTaskRemoved += OnProgrammeTaskRemoved;
        ProgrammeDataEventController.OnProgrammeExcludedTasks += OnProgrammeExcludedTasks;
        ProgrammeDataEventController.OnResourceUpdated += OnResourceUpdated;
        ProgrammeDataEventController.OnProgrammeExcludedResources += OnProgrammeExcludedResources;
        ProgrammeView.OnNodeExpansion += OnNodeExpansion;
        ProgrammeView.OnNodeVisibility += OnNodeVisibility;
        ProgrammeView.OnNodeSelect += OnNodeSelect;
        ProgrammeView.OnNodeRename += OnNodeRename;

        var programme = ProgrammeDataController.CurrentProgramme;
        if (programme != null)
        {
            OnProgrammeCreate(programme);
            OnProgrammeExcludedTasks(programme);
            OnProgrammeExcludedResources(programme);
        }
    }

    public void Dispose()
    {
        ProgrammeDataEventController.OnProgrammeCreated -= OnProgrammeCreate;
        ProgrammeDataEventController.OnProgrammeRemoved -= OnProgrammeRemove;
        ProgrammeDataEventController.OnProgrammeTaskEdited -= OnProgrammeTaskEdited;
        ProgrammeDataEventController.OnProgrammeTaskRenamed -= OnProgrammeTaskRenamed;
        ProgrammeDataEventController.OnProgrammeTaskCreated -= OnProgrammeTaskCreated;
        ProgrammeDataEventController.OnProgrammeTaskRemoved -= OnProgrammeTaskRemoved;
        ProgrammeDataEventController.OnProgrammeExcludedTasks -= OnProgrammeExcludedTasks;
        ProgrammeDataEventController.OnResourceUpdated -= OnResourceUpdated;
        ProgrammeDataEventController.OnProgrammeExcludedResources -= OnProgrammeExcludedResources;
        ProgrammeView.OnNodeExpansion -= OnNodeExpansion;
        ProgrammeView.OnNodeVisibility -= OnNodeVisibility;
        ProgrammeView.OnNodeSelect -= OnNodeSelect;
        ProgrammeView.OnNodeRename -= OnNodeRename;
    }

    /// <summary>
    /// The direction follows the node's current state, so collapsed nodes expand and expanded nodes
    /// collapse. Holding Alt ORs in the Recursively flag.
    /// </summary>
    void OnNodeExpansion(ProgrammeParentNode parentNode)
    {
        var operation = parentNode.AreChildNodesExpanded ? HierarchyNodeOperation.Collapse : HierarchyNodeOperation.Expand;
        if (ModifierKeys.Alt)
        {
            operation |= HierarchyNodeOperation.Recursively;
        }

        ProgrammeView.OperateOnNode(_fileRoot, parentNode, operation);
    }

    /// <summary>
    /// Resources are checked before tasks. A node in neither map, such as a calendar or container
    /// node, or an id the programme no longer holds, does nothing.
    /// </summary>
    void OnNodeVisibility(ProgrammeNode node)
    {
        if (NodeResources.TryGetValue(node, out var uniqueId) && CurrentProgramme.ResourceMap.TryGetValue(uniqueId, out var resource))
        {
            ToggleResourceInclusion(resource);
        }
        else if (NodeTasks.TryGetValue(node, out uniqueId) && CurrentProgramme.TaskMap.TryGetValue(uniqueId, out var task))
        {
            ToggleTaskInclusionRecursive(task);
        }
    }

    /// <summary>
    /// Only task nodes change ActiveTask; clicks on other nodes are ignored.
    /// </summary>
    void OnNodeSelect(ProgrammeNode node)
    {
        if (NodeTasks.TryGetValue(node, out var uniqueId) && CurrentProgramme.TaskMap.TryGetValue(uniqueId, out var task))
        {
            ActiveTask.Value = task;
        }
    }

    /// <summary>
    /// Only sends the request. The node's Name is changed in OnProgrammeTaskRenamed and
    /// OnProgrammeTaskEdited, not here.
    /// </summary>
    void OnNodeRename(ProgrammeNode node, string input)
    {
        if (NodeTasks.TryGetValue(node, out var uniqueId) && CurrentProgramme.TaskMap.TryGetValue(uniqueId, out var task))
        {
            var data = new ProgrammeTaskRenameData
            {
                UniqueId = task.UniqueId,
                Name = input
            };

            ProgrammeDataController.RenameTask(data);
        }
    }

    /// <summary>
    /// Tree shape: a file root, then the programme node with its date range, then the Calendars,
    /// Resources and Tasks containers. The file root is named "Created Programme" for created
    /// programmes and after the file name otherwise. Only the file root and the programme node
    /// start expanded.
    /// </summary>
    void OnProgrammeCreate(Programme programme)
    {
        string rootName;
        if (programme.Created)
        {
            rootName = "Created Programme";
        }
        else
        {
            rootName = Path.GetFileName(programme.FilePath);
        }

        _fileRoot = new ProgrammeParentNode(rootName, null, null, false, false, false, null);
        _fileRoot.AreChildNodesExpanded = true;

        var dateRange = DateRange((DateTime)programme.StartDateTime, (DateTime)programme.FinishDateTime);
        var programmeRoot = new ProgrammeParentNode(programme.Name, null, dateRange, false, false, false, _fileRoot);
        programmeRoot.AreChildNodesExpanded = true;
        _fileRoot.Children.Add(programmeRoot);

        var calendarRoot = new ProgrammeParentNode(Calendars, null, null, false, false, false, programmeRoot);
        BuildCalendars(calendarRoot, programme.Calendars);
        programmeRoot.Children.Add(calendarRoot);

        var resourceRoot = new ProgrammeParentNode(Resources, null, null, false, false, false, programmeRoot);
        BuildResources(resourceRoot, programme.Resources, programme.ExcludedResources);
        programmeRoot.Children.Add(resourceRoot);

        _taskRoot = new ProgrammeParentNode(Tasks, null, null, false, false, false, programmeRoot);
        _tbCreatedTasksRoot = new ProgrammeParentNode(LorsaniaCreatedTasks, null, null, false, false, false, _taskRoot);
        // Each root task goes either to _taskRoot or to the LorsaniaBuilder container, depending
        // on IsCreatedByLorsaniaBuilder.
        BuildRootTasks(_taskRoot, _tbCreatedTasksRoot, programme.Tasks, programme.ExcludedTasks);
        programmeRoot.Children.Add(_taskRoot);
        // The container is appended after BuildRootTasks has run, so it comes after every file
        // root task in Tasks.
        _taskRoot.Children.Add(_tbCreatedTasksRoot);

        ProgrammeView.SetRootNode(_fileRoot);
    }

    void OnProgrammeRemove(Programme _, bool __)
    {
        ClearView();
    }

    /// <summary>
    /// Drops the tree and both two-way indexes together, so no stale node can be matched to an id
    /// afterwards.
    /// </summary>
    void ClearView()
    {
        _fileRoot = null;

        TaskNodes.Clear();
        NodeTasks.Clear();
        ResourceNodes.Clear();
        NodeResources.Clear();

        ProgrammeView.Clear();
    }

    /// <summary>
    /// Tasks without a node are ignored. If the task's expected parent differs from the node's
    /// current parent, the whole tree is rebuilt later through DelayCall instead of moving the
    /// node. Otherwise the renamed node only needs a refresh.
    /// </summary>
    void OnProgrammeTaskEdited(ProgrammeTask task)
    {
        if (TaskNodes.TryGetValue(task.UniqueId, out var node))
        {
            node.Name = task.Name;

            if (HasToRebuild(task, node))
            {
                DelayCall.AddUnique(Rebuild);
            }
            else
            {
                ProgrammeView.DelayedRefresh();
            }
        }
    }

    /// <summary>
    /// Finds the node's current parent with a linear scan over every task node. Root tasks sit
    /// under _taskRoot or the LorsaniaBuilder container, neither of which is in TaskNodes, so their
    /// parent stays null. GetTaskParentNode returns the container for any task without ParentTask,
    /// so editing a root task always returns true.
    /// </summary>
    bool HasToRebuild(ProgrammeTask task, ProgrammeNode node)
    {
        ProgrammeParentNode parent = null;
        foreach (var pair in TaskNodes)
        {
            if (pair.Value is ProgrammeParentNode p && p.Children.Contains(node))
            {
                parent = p;
                break;
            }
        }

        var correctParent = GetTaskParentNode(task);
        return parent != correctParent;
    }

    /// <summary>
    /// Reads the programme through the event controller. If it is null, the view is left cleared.
    /// </summary>
    void Rebuild()
    {
        ClearView();
        if (CurrentProgramme != null)
        {
            OnProgrammeCreate(CurrentProgramme);
            OnProgrammeExcludedTasks(CurrentProgramme);
            OnProgrammeExcludedResources(CurrentProgramme);
        }
    }

    /// <summary>
    /// The refresh happens even if the task has no node.
    /// </summary>
    void OnProgrammeTaskRenamed(ProgrammeTask task)
    {
        if (TaskNodes.TryGetValue(task.UniqueId, out var node))
        {
            node.Name = task.Name;
        }

        ProgrammeView.DelayedRefresh();
    }

    /// <summary>
    /// The new task and its whole subtree are built under the parent chosen by GetTaskParentNode.
    /// SetRootNode is then called again so the view picks up the added nodes. The parent task's
    /// node must already exist.
    /// </summary>
    void OnProgrammeTaskCreated(ProgrammeTask task)
    {
        var parentNode = GetTaskParentNode(task);

        var excludedTasks = new HashSet<int>(CurrentProgramme.ExcludedTasks);
        BuildTask(parentNode, task, excludedTasks);

        ProgrammeView.SetRootNode(_fileRoot);
    }

    /// <summary>
    /// Tasks with no ParentTask go under the LorsaniaBuilder container. Otherwise the result is the
    /// parent task's node, or null when the parent has no node, because TryGetValue leaves it null.
    /// </summary>
    ProgrammeParentNode GetTaskParentNode(ProgrammeTask task)
    {
        ProgrammeParentNode parentNode = _tbCreatedTasksRoot;
        if (task.ParentTask != null)
        {
            TaskNodes.TryGetValue(task.ParentTask.UniqueId, out var parentTaskNode);
            parentNode = parentTaskNode as ProgrammeParentNode;
        }

        return parentNode;
    }

    /// <summary>
    /// File root tasks, meaning those with no parent that were not created by LorsaniaBuilder, live
    /// directly under _taskRoot; every other task is found through GetTaskParentNode. Without a
    /// parent node nothing changes and the view is not reset.
    /// </summary>
    void OnProgrammeTaskRemoved(ProgrammeTask task)
    {
        var parentNode = task.ParentTask == null && !task.IsCreatedByLorsaniaBuilder ? _taskRoot : GetTaskParentNode(task);
        if (parentNode == null)
        {
            return;
        }

        if (TaskNodes.TryGetValue(task.UniqueId, out var node))
        {
            TaskNodes.Remove(task.UniqueId);
            NodeTasks.Remove(node);
            parentNode.Children.Remove(node);
        }

        ProgrammeView.SetRootNode(_fileRoot);
    }

    /// <summary>
    /// Sets IsIncluded on every task in programme.Tasks that has a node, so the nodes match the
    /// programme's exclusion set.
    /// </summary>
    void OnProgrammeExcludedTasks(Programme programme)
    {
        var excludedTasks = programme.ExcludedTasks;
        foreach (var task in programme.Tasks)
        {
            if (TaskNodes.TryGetValue(task.UniqueId, out var node))
            {
                node.IsIncluded = !excludedTasks.Contains(task.UniqueId);
            }
        }

        ProgrammeView.DelayedRefresh();
    }

    /// <summary>
    /// Recomputes the display name and date text of a known resource; unknown ids are ignored.
    /// </summary>
    void OnResourceUpdated(ProgrammeResource resource)
    {
        if (!ResourceNodes.TryGetValue(resource.UniqueId, out var node))
        {
            return;
        }

        node.Name = resource.DisplayName;
        resource.GetDateBounds(out var start, out var end);
        node.DateText = DateRange(start, end);
        ProgrammeView.DelayedRefresh();
    }

    void OnProgrammeExcludedResources(Programme programme)
    {
        var excludedResources = programme.ExcludedResources;
        foreach (var resource in programme.Resources)
        {
            if (ResourceNodes.TryGetValue(resource.UniqueId, out var node))
            {
                node.IsIncluded = !excludedResources.Contains(resource.UniqueId);
            }
        }

        ProgrammeView.DelayedRefresh();
    }

    /// <summary>
    /// A missing start or end becomes default(DateTime), which equals DateTime.MinValue, so
    /// DateRange returns empty text for that calendar. Calendar nodes are not indexed, so view
    /// events on them do nothing.
    /// </summary>
    void BuildCalendars(ProgrammeParentNode calendarRoot, List<ProgrammeCalendar> calendars)
    {
        foreach (var calendar in calendars)
        {
            var calendarName = calendar.Name;
            var start = (DateTime)(calendar.StartDateTime ?? (WrappedDateTime)(DateTime?)default(DateTime));
            var end = (DateTime)(calendar.EndDateTime ?? (WrappedDateTime)(DateTime?)default(DateTime));
            var dateText = DateRange(start, end);
            var node = new ProgrammeNode(calendarName, null, dateText, false, false, false, calendarRoot);
            calendarRoot.Children.Add(node);
        }
    }

    /// <summary>
    /// Resources are leaf nodes whose inclusion comes from the excluded set. A repeated UniqueId
    /// makes AddResourceNode throw.
    /// </summary>
    void BuildResources(ProgrammeParentNode resourceRoot, List<ProgrammeResource> resources, HashSet<int> excludedResources)
    {
        foreach (var resource in resources)
        {
            resource.GetDateBounds(out var start, out var end);
            var dateText = DateRange(start, end);
            var resourceNode = new ProgrammeNode(resource.DisplayName, null, dateText, false, false, false, resourceRoot);
            var uniqueId = resource.UniqueId;
            resourceNode.IsIncluded = !excludedResources.Contains(uniqueId);
            AddResourceNode(resourceNode, uniqueId);
            resourceRoot.Children.Add(resourceNode);
        }
    }

    void AddResourceNode(ProgrammeNode resourceNode, int uniqueId)
    {
        ResourceNodes.Add(uniqueId, resourceNode);
        NodeResources.Add(resourceNode, uniqueId);
    }

    /// <summary>
    /// Only root tasks start a build; BuildTask reaches their descendants through ChildTasks.
    /// </summary>
    void BuildRootTasks(ProgrammeParentNode parentNode, ProgrammeParentNode createdTasksParentNode, List<ProgrammeTask> tasks, HashSet<int> excludedTasks)
    {
        foreach (var task in tasks)
        {
            if (task.IsRootTask)
            {
                BuildTask(task.IsCreatedByLorsaniaBuilder ? createdTasksParentNode : parentNode, task, excludedTasks);
            }
        }
    }

    /// <summary>
    /// Every task node is a ProgrammeParentNode, even without children. Children are built
    /// depth-first before the node itself is registered and added, so a child enters TaskNodes
    /// before its parent. The displayed id comes from UniqueTaskId, while the maps are keyed by
    /// UniqueId.
    /// </summary>
    void BuildTask(ProgrammeParentNode parentNode, ProgrammeTask task, HashSet<int> excludedTasks)
    {
        var taskName = task.Name;
        var uniqueTaskId = task.UniqueTaskId;
        var dateText = DateRange((DateTime)task.StartDateTime, (DateTime)task.FinishDateTime);
        var isCreatedByLorsaniaBuilder = task.IsCreatedByLorsaniaBuilder;
        var isSelectable = task.IsSelectableTask;
        var taskNode = new ProgrammeParentNode(taskName, uniqueTaskId, dateText, true, isCreatedByLorsaniaBuilder, isSelectable, parentNode);

        var childTasks = task.ChildTasks;
        for (int i = 0; i < childTasks.Count; i++)
        {
            BuildTask(taskNode, childTasks[i], excludedTasks);
        }

        var uniqueId = task.UniqueId;
        taskNode.IsIncluded = !excludedTasks.Contains(uniqueId);
        AddTaskNode(taskNode, uniqueId);
        parentNode.Children.Add(taskNode);
    }

    void AddTaskNode(ProgrammeNode taskNode, int uniqueId)
    {
        TaskNodes.Add(uniqueId, taskNode);
        NodeTasks.Add(taskNode, uniqueId);
    }

    /// <summary>
    /// The clicked task's current state decides the result for the whole subtree. For example, if
    /// task 5 is excluded and its child 6 is included, clicking 5 removes both from the set. The
    /// work is done on a copy, and the programme is updated only through SetExcludedTasks.
    /// </summary>
    void ToggleTaskInclusionRecursive(ProgrammeTask task)
    {
        var excludedTasks = CurrentProgramme.ExcludedTasks;
        var newExcludedTasks = new HashSet<int>(excludedTasks);
        var wasExcluded = excludedTasks.Contains(task.UniqueId);

        SetTaskInclusion(excludedTasks, newExcludedTasks, task, wasExcluded);

        ProgrammeDataController.SetExcludedTasks(newExcludedTasks);
    }

    /// <summary>
    /// Here include means removal from the exclusion set, and it is applied to the task and then to
    /// each descendant, depth-first.
    /// </summary>
    void SetTaskInclusion(HashSet<int> excludedTasks, HashSet<int> newExcludedTasks, ProgrammeTask task, bool include)
    {
        if (include)
        {
            newExcludedTasks.Remove(task.UniqueId);
        }
        else
        {
            newExcludedTasks.Add(task.UniqueId);
        }

        for (int i = 0; i < task.ChildTasks.Count; i++)
        {
            var child = task.ChildTasks[i];
            SetTaskInclusion(excludedTasks, newExcludedTasks, child, include);
        }
    }

    /// <summary>
    /// Flips the one resource id in a copy of the exclusion set and sends the copy to the data
    /// controller.
    /// </summary>
    void ToggleResourceInclusion(ProgrammeResource resource)
    {
        var excludedResources = CurrentProgramme.ExcludedResources;
        var newExcludedResources = new HashSet<int>(excludedResources);
        var wasExcluded = excludedResources.Contains(resource.UniqueId);

        if (wasExcluded)
        {
            newExcludedResources.Remove(resource.UniqueId);
        }
        else
        {
            newExcludedResources.Add(resource.UniqueId);
        }

        ProgrammeDataController.SetExcludedResources(newExcludedResources);
    }

}
