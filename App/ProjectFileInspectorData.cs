/// <summary>
/// Panel listing the project file actions offered for the selected project files.
/// </summary>
public class ProjectFileInspectorData : ContextActionsPanelData
{
	public override string PanelName => "Project File";
	public override InspectorPanelPriority PanelPriority => InspectorPanelPriority.ProjectFile;
}
