/*
 * Fills the task editing panel when exactly one task is selected and keeps that panel in step with
 * later edits to the task. It remembers the current inspector data and task, and it subscribes to
 * task edit events only while a task is shown. Renames go to the programme data controller, and
 * deletes go to the delete controller.
 */
using Deets;
using VALVIDEX.Model;

public class SelectableTaskSettingsDataProvider : IInspectorDataProvider
{
	public readonly ITaskDeleteController TaskDeleteController;
	public readonly VALVIDEX.Controller.IProgrammeDataController ProgrammeDataController;
	public readonly VALVIDEX.Controller.IProgrammeDataEventController ProgrammeDataEventController;
	
	private VALVIDEX.Controller.ProgrammeTask _currentTask;
	private InspectorData _currentData;
	public Feature Feature => Features.EditTask;

	private NamedAction _deleteAction = new ("Delete Task", null);
	
	public SelectableTaskSettingsDataProvider(ITaskDeleteController taskDeleteController, VALVIDEX.Controller.IProgrammeDataController programmeDataController, VALVIDEX.Controller.IProgrammeDataEventController programmeDataEventController)
	{
		TaskDeleteController = taskDeleteController;
		ProgrammeDataController = programmeDataController;
		ProgrammeDataEventController = programmeDataEventController;
	}

	#region IInspectorDataProvider Implementation

	public void ProvideData(InspectorData data)
	{
		_currentData = data;
		_currentTask = null;
		// The handler is detached on every call before it may be attached again, so repeated calls
		// never stack duplicate subscriptions and a non-task selection stops listening.
		ProgrammeDataEventController.OnProgrammeTaskEdited -= OnTaskEdited;
		
		// Any selection other than exactly one task leaves _currentTask null and returns without a
		// panel.
		if (!data.Targets.TryGetOnlyOneOfType(out _currentTask))
			return;

		var taskSettings = data.GetOrCreate<SelectableTaskSettingsData>().Value;
		PopulateView(taskSettings);
		ProgrammeDataEventController.OnProgrammeTaskEdited += OnTaskEdited;
	}

	private void OnTaskEdited(VALVIDEX.Controller.ProgrammeTask task)
	{
		// Edits to other tasks are ignored; a matching edit repopulates the same panel and raises
		// its change event so the view redraws.
		if (task == _currentTask)
		{
			var eventfulSettings = _currentData.GetOrCreate<SelectableTaskSettingsData>();
			PopulateView(eventfulSettings.Value);
			eventfulSettings.InvokeOnValueChanged();
		}
	}

	#endregion

	#region Logic

	private void PopulateView(SelectableTaskSettingsData data)
	{
		// Only tasks whose creation flag is set get a delete callback; the others keep an action
		// with no callback, and their name field is also made non-interactive.
		var deleteAction = _currentTask.IsCreatedByLorsaniaBuilder ? () => DeleteTask(_currentTask) : (UnityEngine.Events.UnityAction)null;
		_deleteAction = _deleteAction.WithAction(deleteAction);
		FeatureEnforcer.Enforce(Feature, ref _deleteAction);
		
		// RenameTask is detached while the task's own name is written in, so that assignment
		// cannot reach RenameTask and issue a rename.
		data.TaskName.Value.Text.OnValueChangedTo -= RenameTask;
		data.TaskName.Value.Text.Value = _currentTask.Name;
		data.TaskName.Value.Text.OnValueChangedTo += RenameTask;
		data.TaskName.Value.DataIsInteractable.Value = _currentTask.IsCreatedByLorsaniaBuilder;
		FeatureEnforcer.Enforce(Feature, data)?.AddReadonly("TaskName");
		
		data.StartDate = _currentTask.StartDateTime.ToString("dd/MM/yy HH:mm");
		data.EndDate = _currentTask.FinishDateTime.ToString("dd/MM/yy HH:mm");
		// Only one action is listed, and it is the stored delete action after enforcement has been
		// applied to it.
		data.Actions.SetContents(Collections.WrapInArray(_deleteAction), false);
	}

	private void DeleteTask(VALVIDEX.Controller.ProgrammeTask task)
	{
		TaskDeleteController.RequestDelete(task);
	}

	private void RenameTask(MixedValue<string> name)
	{
		//Contruct rename command payload
		ProgrammeTaskRenameData renameTaskPayload = new ProgrammeTaskRenameData
		{
			UniqueId = _currentTask.UniqueId,
			Name = name.Value
		};
		
		//Execute command in controller
		ProgrammeDataController.RenameTask(renameTaskPayload);
	}

	#endregion
}
