/// <summary>
/// Shows the context actions (the archive and restore ProjectFileContextActions keeps) in the project file panel while
/// project files are selected.
/// </summary>
public class ProjectFileInspectorDataProvider : ContextActionsPanelProvider<ProjectFileInspectorData>
{
	public readonly IProjectFileSelection Selection;

	public override Feature Feature => Features.ProjectFile;

	protected override bool HasSelection => !Selection.IsNullOrEmpty();

	public ProjectFileInspectorDataProvider(ISelectionContextActions contextActions, IProjectFileSelection selection) : base(contextActions)
	{
		Selection = selection;
	}
}
