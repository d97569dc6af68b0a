/*
 * Limits the material selection to materials: whenever an item that is not MaterialData is added
 * to the underlying selection, the whole selection is cleared. Dispose detaches the handler.
 */
using System;

public class MaterialSelectionController : IDisposable
{
    public readonly IMaterialSelection Selection;

    public MaterialSelectionController(IMaterialSelection selection)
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
        if (selection is not MaterialData)
        {
            Selection.Clear();
        }
    }
}
