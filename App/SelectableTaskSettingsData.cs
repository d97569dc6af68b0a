/*
 * Holds the task editing panel: a delete action list, an editable name field, and the start and
 * end times as text.
 */
using Deets;

public class SelectableTaskSettingsData : IInspectorItemData
{
	[DisplayName("")]
	public readonly NamedActionList Actions = new();
	
	/// <summary>
	/// The name field starts empty and shows the hint text until a name is set.
	/// </summary>
	public readonly EventfulValue<InputFieldData> TaskName = new(new InputFieldData(null, "Enter Task Name..."));
	
	public string StartDate;
	public string EndDate;

	public string PanelName => "Edit Task";
	public InspectorPanelPriority PanelPriority => InspectorPanelPriority.SelectableTask;
}
