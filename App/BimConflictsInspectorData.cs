/*
 * Builds the "Conflicts" inspector panel for one sub-selected project object. ProvideData keeps
 * the InspectorData only when there is exactly one target, that target is an IProjectObject and a
 * sub-selection exists. It then asks the scene filter controller for the conflict groups of the
 * first sub-selection's ids and writes a tree of header and action fields into a
 * BimConflictsInspectorDataProvider component. On each delayed sub-selection change, Refresh
 * clears the old groups, rebuilds them and raises the change event. The collapse state of each
 * group outlives these rebuilds in _collapsedGroups.
 */
using Deets;
using VALVIDEX.Controller;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Wraps conflict groups in an <see cref="EventfulField"/>.
/// This is because conflict groups won't live on the InspectorData
/// as we want to display multiple conflicts of different types,
/// requiring this data to be more component based.
/// </summary>
public class BimConflictsInspectorData : IInspectorDataProvider, IDisposable
{
	private readonly ISubSelection _subSelection;
	private readonly ISceneFilterController _sceneFilterController;
	private readonly IProjectTimeline _projectTimeline;
	private readonly IActiveTask _activeTask;

	private InspectorData _data;
	public Feature Feature => Features.BIM;

	/// <summary>
	/// A key here means the group header is collapsed, and its value says whether that group's
	/// nested Linked Tasks header is collapsed. A missing key means both headers start expanded.
	/// </summary>
	private Dictionary<TaskElementConflictGroup, bool> _collapsedGroups = new Dictionary<TaskElementConflictGroup, bool> { };

	public BimConflictsInspectorData(ISubSelection subSelection, ISceneFilterController sceneFilterController, IProjectTimeline projectTimeline, IActiveTask activeTask)
	{
		_subSelection = subSelection;
		_sceneFilterController = sceneFilterController;
		_projectTimeline = projectTimeline;
		_activeTask = activeTask;
	}

	public void Dispose()
	{
		// The handler is attached only after a qualifying ProvideData, so removing it here is the
		// only cleanup needed.
		_subSelection.OnSubSelectionChanged.OnDelayedEvent -= HandleSubSelectionChanged;
	}

	private void HandleSubSelectionChanged(ObjectSubSelection _)
	{
		Refresh();
	}

	private void Refresh()
	{
		if (_data == null)
			return;

		// Soft reset the provider data before invoking update.
		if (_data.TryGet<BimConflictsInspectorDataProvider>(out var provider))
		{
			provider.Value.ConflictGroups = null;
		}

		// ProvideData re-checks the stored data and either writes the groups back or leaves them
		// null when no ids or conflicts are found.
		ProvideData(_data);
		// The change event is raised only on a component that existed before this refresh; a
		// component first created by this ProvideData is not signalled here.
		provider?.InvokeOnValueChanged();
	}


	public void ProvideData(InspectorData data)
	{
		// Clearing _data and unsubscribing first means the handler is attached at most once, and a
		// later Refresh does nothing if this target doesn't qualify.
		_data = null;
		_subSelection.OnSubSelectionChanged.OnDelayedEvent -= HandleSubSelectionChanged;

		if (data.Targets.TryGetOnlyOne(out var target) &&
			target is IProjectObject projectObject &&
			_subSelection.HasSubSelection)
		{
			_data = data;

			GatherConflictGroups(projectObject);

			_subSelection.OnSubSelectionChanged.OnDelayedEvent += HandleSubSelectionChanged;
		}
	}


	private void GatherConflictGroups(IProjectObject projectObject)
	{
		// Only the first sub-selection's ids are used; any further sub-selections are ignored.
		var subSelection = _subSelection.FirstOrDefault();
		var selectedInstanceIds = subSelection.SelectedIds;

		if (selectedInstanceIds.IsNullOrEmpty())
			return;

		var conflictGroups = _sceneFilterController.GetConflictsForElements(projectObject, selectedInstanceIds);

		if (conflictGroups.IsNullOrEmpty())
			return;

		// The component is created only when at least one conflict group exists.
		var provider = _data.GetOrCreate<BimConflictsInspectorDataProvider>();
		var conflictData = new List<EventfulField>();

		foreach (var conflictGroup in conflictGroups)
		{
			GetConflictGroupCollapsedState(conflictGroup, out var conflictGroupCollapsed, out var tasksCollapsed);

			// Collapsing stores the tasks state captured at build time; expanding drops the entry.
			// So a group collapsed with tasks collapsed stores {group: true}, and after it is
			// expanded the next rebuild shows its tasks expanded.
			var conflictGroupData = new HeaderFieldData((bool isCollapsed) =>
			{
				// If collapsed, store the state for the linked items header. Otherwise, remove the state entirely.
				if (isCollapsed)
					_collapsedGroups[conflictGroup] = tasksCollapsed;
				else
					_collapsedGroups.Remove(conflictGroup);
			}, conflictGroupCollapsed);

			conflictData.Add(EventfulField.Create($"Conflict Group ({conflictGroup.ConflictStart:g} - {conflictGroup.ConflictEnd:g})", conflictGroupData));

			// Clicking the time label moves the project timeline to the conflict's start.
			var navigateAction = new NamedAction($"{conflictGroup.ConflictStart:g}", () => _projectTimeline.CurrentDateTime.Value = conflictGroup.ConflictStart);
			conflictGroupData.Fields.Add(EventfulField.Create("Conflict Time", navigateAction));

			// Replaces the sub-selection on this object with every conflicting instance id.
			var selectSceneElementsAction = new NamedAction($"Select Elements ({conflictGroup.InstanceIds.Count})", () => _subSelection.SetSelection(projectObject, conflictGroup.InstanceIds.ToList()));
			conflictGroupData.Fields.Add(EventfulField.Create("All Conflicting Elements", selectSceneElementsAction));

			var taskLinkedElementsData = new HeaderFieldData((bool isCollapsed) =>
			{
				// The tasks state is remembered only while the group has an entry, that is, while
				// the group is collapsed.
				if (_collapsedGroups.ContainsKey(conflictGroup))
					_collapsedGroups[conflictGroup] = isCollapsed;
			}, tasksCollapsed);

			conflictGroupData.Fields.Add(EventfulField.Create($"Linked Tasks ({conflictGroup.TaskLinkedElements.Count})", taskLinkedElementsData));

			foreach (var task in conflictGroup.TaskLinkedElements)
			{
				var taskAction = new NamedAction($"Select Task", () => _activeTask.Value = task);
				// The action and the extra callback both make this task the active task.
				taskLinkedElementsData.Fields.Add(EventfulField.Create(task.Name, taskAction, false, () => _activeTask.Value = task));
			}
		}

		provider.Value.ConflictGroups = conflictData.ToArray();
	}

	/// <summary>
	/// Reads the saved state; with no entry, both outputs stay false (expanded).
	/// </summary>
	private void GetConflictGroupCollapsedState(TaskElementConflictGroup group, out bool rootCollapsed, out bool tasksCollapsed)
	{
		rootCollapsed = false;
		tasksCollapsed = false;

		if (_collapsedGroups.TryGetValue(group, out var isConflictGroupCollapsed))
		{
			rootCollapsed = true;
			tasksCollapsed = isConflictGroupCollapsed;
		}
	}
}
