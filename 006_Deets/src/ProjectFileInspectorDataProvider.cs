using System;
using Deets;

/// <summary>
/// Shows the context actions (the archive and restore ProjectFileContextActions keeps) in the project file panel while
/// project files are selected.
/// </summary>
public class ProjectFileInspectorDataProvider : IInspectorDataProvider, IDisposable
{
	public readonly ISelectionContextActions ContextActions;
	public readonly IProjectFileSelection Selection;
	private ProjectFileInspectorData _data;

	public Feature Feature => Features.ProjectFile;

	public ProjectFileInspectorDataProvider(ISelectionContextActions contextActions, IProjectFileSelection selection)
	{
		ContextActions = contextActions;
		Selection = selection;
	}

	public void Dispose()
	{
		ContextActions.OnCollectionModified -= DelayedRefresh;
		DelayCall.UniqueCalls.Remove(Refresh);
	}

	public void ProvideData(InspectorData data)
	{
		_data = null;
		ContextActions.OnCollectionModified -= DelayedRefresh;

		if (Selection.IsNullOrEmpty())
			return;

		_data = data.GetOrCreate<ProjectFileInspectorData>().Value;
		ContextActions.OnCollectionModified += DelayedRefresh;
		DelayedRefresh();
	}

	private void DelayedRefresh()
	{
		DelayCall.AddUnique(Refresh);
	}

	private void Refresh()
	{
		// The selection may have emptied before the deferred call ran.
		if (_data == null)
			return;
		_data.Actions.Clear();
		_data.Actions.SetContents(ContextActions, true);
	}
}
