/*
 * Offers "Delete Set" and "Select All Set Contents" context actions while exactly one selection
 * set, and nothing else, is selected. Each selection change rebuilds the delete action, runs it
 * through the feature gate, and adds or removes both actions. The actions act on the set stored at
 * the latest change.
 */
using System;

public class SelectionSetContextActions : IDisposable
{
	public readonly ISelectionSetController Controller;
	public readonly ISelectionSetsDeleteController DeleteController;
	public readonly ISelectionContextActions ContextActions;
	public readonly ISelectionSetSelection Selection;

	private readonly NamedAction SelectAllAction;
	private NamedAction _deleteAction;
	private SelectionSet _selectedSelectionSet;

	public SelectionSetContextActions(ISelectionSetController controller, ISelectionSetsDeleteController deleteController,
		ISelectionContextActions contextActions, ISelectionSetSelection selection)
	{
		Controller = controller;
		DeleteController = deleteController;
		ContextActions = contextActions;
		Selection = selection;
		SelectAllAction = new NamedAction("Select All Set Contents", SelectAll);
		// No actions are registered until the first collection change arrives, and Dispose must
		// run to detach this handler.
		Selection.OnCollectionModified += OnSelectionChanged;
	}

	public void Dispose()
	{
		Selection.OnCollectionModified -= OnSelectionChanged;
	}

	private void OnSelectionChanged()
	{
		// Because of short-circuiting, if the selection holds other kinds of items, TryGetOnlyOne
		// is not called and the previously stored set remains, but both actions are removed.
		var hasSelection = Selection.ContainsEntireSelection && Selection.TryGetOnlyOne(out _selectedSelectionSet);
		_deleteAction = new NamedAction("Delete Set", DeleteSelectionSet);
		FeatureEnforcer.Enforce(Features.SelectionSets, ref _deleteAction);
		ContextActions.AddOrRemove(hasSelection, _deleteAction);
		ContextActions.AddOrRemove(hasSelection, SelectAllAction);
	}

	private void SelectAll()
	{
		Controller.SelectSet(_selectedSelectionSet);
	}

	private void DeleteSelectionSet()
	{
		DeleteController.RequestDelete(_selectedSelectionSet);
	}
}
