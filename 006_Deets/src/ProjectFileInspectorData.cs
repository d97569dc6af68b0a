using Deets;

/// <summary>
/// Panel listing the project file actions offered for the selected project files.
/// </summary>
public class ProjectFileInspectorData : IInspectorItemData
{
	public string PanelName => "Project File";
	public InspectorPanelPriority PanelPriority => InspectorPanelPriority.ProjectFile;

	[DisplayName("")]
	public NamedActionList Actions = new();
}
