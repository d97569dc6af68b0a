/*
 * Read-only observable map from programme tasks to timeline items. GetOrCreate and GetItem look up
 * a task's item, and ResetItem resets one. Events report deletion, expansion, a popup at a rect,
 * renaming, moves with start, finish and a flag, and sub-task creation between two dates.
 */
using System;
using VALVIDEX.Controller;
using UnityEngine;

public interface ITaskTimelineItems : IReadOnlyEventfulDictionary<ProgrammeTask, TaskTimelineItem>
{
	event Action<ProgrammeTask> OnDelete;
	event Action<ProgrammeTask, bool> OnExpanded;
	event Action<ProgrammeTask, RectTransform, bool> OnShowPopup;
	event Action<ProgrammeTask, string> OnRename;
	event Action<ProgrammeTask, DateTime, DateTime, bool> OnTaskMoved;
	event Action<ProgrammeTask, DateTime, DateTime> OnCreateSubTask;

	void ResetItem(ProgrammeTask task);

	TaskTimelineItem GetOrCreate(ProgrammeTask task);
	TaskTimelineItem GetItem(ProgrammeTask task);
}
