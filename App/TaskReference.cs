/*
 * Identifies a task by its programme's unique id and its own unique id, and checks live tasks
 * against that pair; a null task gives a null reference.
 */
using VALVIDEX.Controller;

public class TaskReference
{
	public string ProgrammeGuid;
	public int UniqueTaskId;

	private TaskReference() {}

	public bool IsForTask(ProgrammeTask task) => task != null && ProgrammeGuid == task.Programme.UniqueId && UniqueTaskId == task.UniqueId;

	public static TaskReference FromTask(ProgrammeTask task) => task == null ? null : new() { ProgrammeGuid = task.Programme.UniqueId, UniqueTaskId = task.UniqueId };
}
