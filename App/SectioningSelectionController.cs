/*
 * Keeps the sectioning selection and the base selection from conflicting. Selecting a tool makes
 * it the only base selection, and adding anything other than a sectioning tool to the base
 * selection clears the tool selection.
 */
using System;

public class SectioningSelectionController : IDisposable
{
    public readonly ISectioningSelection Selection;

    public SectioningSelectionController(ISectioningSelection selection)
    {
        Selection = selection;
        Selection.Base.OnItemAdded += OnBaseSelectionAdded;
        Selection.OnItemAdded += OnSelectionAdded;
    }

    public void Dispose()
    {
        Selection.Base.OnItemAdded -= OnBaseSelectionAdded;
        Selection.OnItemAdded -= OnSelectionAdded;
        Selection.Clear();
    }

    private void OnSelectionAdded(ISelectable selectable)
    {
        // Drops every item except the new tool from the base selection.
        Selection.Base.RemoveWhere(s => s != selectable);
    }

    private void OnBaseSelectionAdded(ISelectable selectable)
    {
        if (!(selectable is SectioningTool))
        {
            Selection.Clear();
        }
    }
}
