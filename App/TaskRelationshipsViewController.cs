/*
 * Lists the tasks related to the active task as clickable rows. These are its predecessors, its
 * successors, its child tasks and, for a created non-root task, its parent. Each row shows the
 * name, the formatted start and finish and the relation type. Clicking a row makes that task
 * active.
 */
using VALVIDEX.Controller;

public class TaskRelationshipsViewController : DynamicInfoViewController
{
	/// <summary>
	/// Day/month/two-digit year followed by 24-hour hours and minutes.
	/// </summary>
	public const string DateTimeFormat = "dd/MM/yy HH:mm";

	public readonly IProgrammeDataEventController ProgrammeDataEventController;

	public TaskRelationshipsViewController(IActiveTask activeTask, IDynamicInfoView view, IProgrammeDataEventController programmeDataEventController) : base(activeTask, view)
	{
		ProgrammeDataEventController = programmeDataEventController;
		// A removed task leaves its neighbours' rows, so the active task's rows are drawn again.
		ProgrammeDataEventController.OnProgrammeTaskRemoved += OnTaskRemoved;
	}

	public override void Dispose()
	{
		base.Dispose();
		ProgrammeDataEventController.OnProgrammeTaskRemoved -= OnTaskRemoved;
	}

	private void OnTaskRemoved(ProgrammeTask task) => OnCurrentTaskChanged(ActiveTask.Value);

	protected override void OnCurrentTaskChanged(ProgrammeTask task)
	{
		// The previous task's rows are cleared first, so a null task leaves the view empty.
		View.ClearItems();
		if (task is null)
		{
			return;
		}

		foreach (ProgrammeTask predecessor in task.Predecessors)
		{
			AddItem(predecessor, "Precessor");
		}

		foreach (ProgrammeTask successor in task.Sucessors)
		{
			AddItem(successor, "Successor");
		}

		foreach (ProgrammeTask childTask in task.ChildTasks)
		{
			AddItem(childTask, "Sub Task");
		}

		// A root task gets no parent row, and only created tasks get one.
		if (!task.IsRootTask && task.IsCreated)
		{
			AddItem(task.ParentTask, "Parent");
		}
	}

	private void AddItem(ProgrammeTask task, string type)
	{
		// A missing start or finish date passes null for that column.
		View.AddItem(() => OnTaskItemSelected(task), task.Name, task.StartDateTime?.ToString(DateTimeFormat), task.FinishDateTime?.ToString(DateTimeFormat), type);
	}

	private void OnTaskItemSelected(ProgrammeTask task)
	{
		// Setting ActiveTask.Value is how a row click switches the task these views show.
		ActiveTask.Value = task;
	}
}
