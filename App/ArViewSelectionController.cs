/*
 * Keeps the AR view selection consistent. Adding any item that is not an ArView clears the whole
 * selection, and removing a selected ArView from the data clears it too. Handlers are attached in
 * the constructor and detached in Dispose.
 */
using System;

public class ArViewSelectionController : IDisposable
{
    public readonly IArViewSelection Selection;
    public readonly IProjectArViewDataController DataController;

    public ArViewSelectionController(IArViewSelection selection, IProjectArViewDataController dataController)
    {
        Selection = selection;
        DataController = dataController;

        Selection.Base.OnItemAdded += OnSelectionAdded;
        DataController.OnRemoved += OnDataRemoved;
    }

    public void Dispose()
    {
        Selection.Base.OnItemAdded -= OnSelectionAdded;
        DataController.OnRemoved -= OnDataRemoved;
    }

    private void OnDataRemoved(ArView arView)
    {
        if (Selection.Contains(arView))
        {
            Selection.Clear();
        }
    }

    private void OnSelectionAdded(ISelectable selection)
    {
        // Clears everything, including the item that was just added.
        if (!(selection is ArView))
        {
            Selection.Clear();
        }
    }
}
