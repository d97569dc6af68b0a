/*
 * Applies a selection set to the live selection and renames sets through undoable steps, passing
 * rename requests on to the data controller.
 */
using System;

public class SelectionSetController : ISelectionSetController
{
	public readonly ISelectionSetDataController SelectionSetDataController;
	public readonly ISelection Selection;
	public readonly ISubSelection SubSelection;
	public readonly IProjectObjectManager ProjectObjectManager;
	public readonly IUndoRedo UndoRedo;

	public SelectionSetController(ISelectionSetDataController selectionSetDataController, ISelection selection,
		ISubSelection subSelection, IProjectObjectManager projectObjectManager, IUndoRedo undoRedo)
	{
		SelectionSetDataController = selectionSetDataController;
		Selection = selection;
		SubSelection = subSelection;
		ProjectObjectManager = projectObjectManager;
		UndoRedo = undoRedo;
	}

	public void SelectSet(SelectionSet selectionSet)
	{
		// The selection is cleared once, before the first entry, so a set with no model entries
		// leaves the current selection untouched.
		var cleared = false;
		
		foreach (var modelKeyPair in selectionSet.ModelSearchIds)
		{
			if (!cleared)
			{
				Selection.Clear();
				cleared = true;
			}
			
			// Keys are project object GUIDs, and objects that are not found are skipped. Stored
			// save ids are mapped to runtime ids before being toggled in the object's
			// sub-selection.
			if (ProjectObjectManager.TryGetProjectObject(modelKeyPair.Key, out var projectObject))
			{
				var runtimeIds = projectObject.ModelLinker.GetRuntimeInstanceIds(modelKeyPair.Value);
				Selection.Add(projectObject);
				SubSelection.GetOrCreate(projectObject).SelectedIds.ApplySelection(SelectionType.Toggle, runtimeIds);
			}
		}
	}

	public void RenameSet(SelectionSet selectionSet, string label)
	{
		// The old label is captured before the change so the undo delegate can restore it. The
		// first delegate renames back to it and the second applies the new label.
		var oldLabel = selectionSet.Name;
		
		UndoRedo.Add(new UndoRedoDelegates(() =>
		{
			SelectionSetDataController.Rename(selectionSet.Guid, oldLabel);
			return true;
		}, () =>
		{
			SelectionSetDataController.Rename(selectionSet.Guid, label);
			return true;
		}).Do());
	}
}
