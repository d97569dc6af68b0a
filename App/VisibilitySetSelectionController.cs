/*
 * Keeps the visibility-set selection limited to visibility sets: adding any other selectable
 * clears the whole selection, and closing the AR view editor clears it too. Dispose removes both
 * subscriptions.
 */
using System;

public class VisibilitySetSelectionController : IDisposable
{
    public readonly IVisibilitySetSelection Selection;
    public readonly IActiveArView ActiveArView;

    public VisibilitySetSelectionController(IVisibilitySetSelection selection, IActiveArView activeArView)
    {
        Selection = selection;
        ActiveArView = activeArView;
        Selection.Base.OnItemAdded += OnSelectionAdded;
        ActiveArView.OnEditorClosed += ClearSelection;
    }

    public void Dispose()
    {
        Selection.Base.OnItemAdded -= OnSelectionAdded;
        ActiveArView.OnEditorClosed -= ClearSelection;
    }

    private void ClearSelection()
    {
        Selection.Clear();
    }
    
    private void OnSelectionAdded(ISelectable selection)
    {
        // The non-set item has already been added, so Clear removes it along with everything else.
        if(selection is not VisibilitySet) ClearSelection();
    }
}
