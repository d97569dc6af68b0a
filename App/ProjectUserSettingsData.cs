/*
 * Holds the user info panel: a remove action list, the shown email, and a permissions dropdown.
 */
using Deets;

public class ProjectUserSettingsData : IInspectorItemData
{
	[DisplayName("")]
	public readonly NamedActionList Actions = new();
	
	public string PanelName => "User Info";
	public InspectorPanelPriority PanelPriority => InspectorPanelPriority.ProjectUser;

	public string Email;
	public DropdownFieldData Permissions;
}
