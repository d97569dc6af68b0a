/*
 * Lists the active task's PdsFields as one key-and-value row each, and rebuilds the view whenever
 * the active task changes.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;

public class PdsViewController : DynamicInfoViewController
{
	public PdsViewController(IActiveTask activeTask, IDynamicInfoView view) : base(activeTask, view) { }

	protected override void OnCurrentTaskChanged(ProgrammeTask task)
	{
		// The view is cleared before the null checks, so a missing task leaves no stale rows.
		View.ClearItems();
		// Tasks without custom fields show an empty list.
		if (task is null || task.PdsFields is null)
		{
			return;
		}

		foreach (KeyValuePair<string, string> field in task.PdsFields)
		{
			View.AddItem(field.Key, field.Value);
		}
	}
}
