/*
 * Keeps selection sets from sharing the selection with other items: whenever anything that is not
 * a SelectionSet is added to the base selection, the selected selection sets are cleared.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SelectionSetSelectionController : IDisposable
{
	public readonly ISelectionSetSelection SelectionSetSelection;

	public SelectionSetSelectionController(ISelectionSetSelection selectionSetSelection)
	{
		SelectionSetSelection = selectionSetSelection;
		SelectionSetSelection.Base.OnItemAdded += OnSelectionAdded;
	}

	public void Dispose()
	{
		SelectionSetSelection.Base.OnItemAdded -= OnSelectionAdded;
	}

	private void OnSelectionAdded(ISelectable selection)
	{
		if (!(selection is SelectionSet))
		{
			SelectionSetSelection.Clear();
		}
	}
}
