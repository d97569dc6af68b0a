/*
 * Keeps the view-state selection limited to view states. Adding any other kind of selectable
 * clears the whole selection, including view states that were already selected.
 */
using System;

public class ViewStateSelectionController : IDisposable
{
    public readonly IViewStateSelection Selection;

    public ViewStateSelectionController(IViewStateSelection selection)
    {
        Selection = selection;
        Selection.Base.OnItemAdded += OnSelectionAdded;
    }

    public void Dispose()
    {
        Selection.Base.OnItemAdded -= OnSelectionAdded;
    }

    private void OnSelectionAdded(ISelectable selection)
    {
        if (selection is not ViewState)
        {
            Selection.Clear();
        }
    }
}
