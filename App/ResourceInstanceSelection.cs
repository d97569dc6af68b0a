/*
 * Tracks selected resource instances on top of a shared selection, and also treats the instances
 * of the selected resource keyframe's assignment as selected. Counting, enumeration and membership
 * checks combine both sources, and directly selected instances take precedence when enumerating.
 * SelectResourceAndFocusNearestTask picks one task assignment of a resource, may move the timeline
 * to that task, and replaces the selection contents with its instances.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;
using TELSANIA.Resources;

public class ResourceInstanceSelection : TypedSelection<ResourceInstance>, IResourceInstanceSelection
{
	public readonly IProjectTimeline ProjectTimeline;
	public readonly IActiveTask ActiveTask;
	public readonly IResourceKeyframeSelection ResourceKeyframeSelection;

	public int InstanceCount => base.Count + ResourceKeyframeSelection.Count;

	public ResourceInstanceSelection(IProjectTimeline projectTimeline, IActiveTask activeTask,
		ISelection selection, IResourceKeyframeSelection resourceKeyframeSelection) : base(selection)
	{
		ProjectTimeline = projectTimeline;
		ActiveTask = activeTask;
		ResourceKeyframeSelection = resourceKeyframeSelection;
	}

	/// <summary>
	/// Yields the directly selected instances when there are any. Only when there are none does it
	/// fall back to the instances of the keyframe selection's assignment, and it yields nothing if
	/// that assignment is null or no keyframe is selected.
	/// </summary>
	public IEnumerable<ResourceInstance> GetProxyEnumerator()
	{
		if (Count > 0)
		{
			foreach (var instance in this)
			{
				yield return instance;
			}
		}
		else if (ResourceKeyframeSelection.Count > 0 && ResourceKeyframeSelection.Assignment != null)
		{
			foreach (var instance in ResourceKeyframeSelection.Assignment.Instances)
			{
				yield return instance;
			}
		}
	}

	/// <summary>
	/// Unlike the enumerator, this checks the assignment whenever it is non-null, without needing a
	/// selected keyframe count above zero.
	/// </summary>
	public bool ContainsInstance(ResourceInstance resource)
	{
		if (Contains(resource))
		{
			return true;
		}

		if (ResourceKeyframeSelection.Assignment != null)
		{
			foreach (var instance in ResourceKeyframeSelection.Assignment.Instances)
			{
				if (instance == resource)
				{
					return true;
				}
			}
		}

		return false;
	}

	public void SelectResourceAndFocusNearestTask(ProgrammeResource resource)
	{
		var taskAssignments = resource.TaskAssignments;
		var currentDateTime = ProjectTimeline.CurrentDateTime;
		var resultDur = System.TimeSpan.MaxValue;
		ResourceTaskAssignment resultTask = null;
		ResourceTaskAssignment resultActiveTask = null;
		ResourceTaskAssignment resultExclude = null;

		// One pass records three assignments. The first is the one for the active task. The second
		// is the first assignment whose dates contain the current time, replaced by the active
		// task's assignment if that one contains it too. The third is, among the rest, the one
		// with the smallest ShortestTimeSpanToExcludedTime result, and strict less-than keeps the
		// earliest one on ties.
		foreach (var taskAssignment in taskAssignments)
		{
			var task = taskAssignment.Task;
			if (ActiveTask.Value == task)
			{
				resultActiveTask = taskAssignment;
			}

			if (task.DoDatesContain(currentDateTime))
			{
				if (resultTask == null || ActiveTask.Value == task)
				{
					resultTask = taskAssignment;
				}
			}
			else
			{
				var dur = task.ShortestTimeSpanToExcludedTime(currentDateTime);

				if (dur < resultDur)
				{
					resultDur = dur;
					resultExclude = taskAssignment;
				}
			}
		}

		// 1. Prioritise already selected task.
		// 2. Priortise task in timeline progress.
		// 3. Prioritise tasks closest but not in timeline progress
		ResourceTaskAssignment focusTask = null;

		// Example: assignment A spans the current time and B is the active task but does not, so
		// resultTask is A and resultActiveTask is B. B differs from A, so B becomes the focus. If
		// the active task does span the current time, both results are the same assignment and no
		// focus is set.
		if (resultActiveTask == null && resultTask == null)
		{
			focusTask = resultExclude;
		}
		else if (resultActiveTask != null && resultActiveTask != resultTask)
		{
			focusTask = resultActiveTask;
		}

		// A focus task lies outside the current time, so the timeline is clamped to it first and
		// the contents are set through a delayed call. With no active assignment, no current
		// assignment and no other task, the selection is left unchanged.
		if (focusTask != null)
		{
			ProjectTimeline.ClampCurrentDateTime(focusTask.Task);
			DelayCall.AddUnique(() => SetContents(focusTask.Instances));
		}
		else
		{
			if (resultActiveTask != null)
			{
				SetContents(resultActiveTask.Instances);
			}
			else if (resultTask != null)
			{
				SetContents(resultTask.Instances);
			}
		}
	}
}
