/*
 * Deletes selection sets as undoable actions. For each set it removes the set from the typed
 * selection and records an undo/redo entry that can recreate it from its guid, search ids, name
 * and entity count. It then removes the set through the data controller.
 */
using System.Collections.Generic;
using Zenject;

public class SelectionSetsDeleteController : DeleteHandler<SelectionSet>, ISelectionSetsDeleteController
{

    private readonly ISelectionSetDataController _selectionSetDataController;
    private readonly IUndoRedo _undoRedo;

    public override DeletePriority Priority => DeletePriority.SelectionSets;
    public override Feature Feature => Features.SelectionSets;

    public SelectionSetsDeleteController(IDeleteManager deleteManager, ISelectionSetSelection selectionSetSelection,  ISelectionSetDataController selectionSetDataController, IUndoRedo undoRedo) : base(deleteManager, selectionSetSelection)
    {
        _selectionSetDataController = selectionSetDataController;
        _undoRedo = undoRedo;
    }

    protected override void OnDelete(IEnumerable<SelectionSet> selectionSets)
    {
        foreach (var selectionSet in selectionSets)
        {
            TypedSelection.Remove(selectionSet);

            // A new set built from the same values is captured, so the undo/redo delegates can
            // recreate it after the original is removed.
            var removedSet = new SelectionSet(selectionSet.Guid, selectionSet.ModelSearchIds, selectionSet.Name, selectionSet.EntityCount);
            // The first delegate recreates the set and the second removes it by guid; Do() is
            // called on the entry as it is added.
            _undoRedo.Add(new UndoRedoDelegates(() =>
            {
                _selectionSetDataController.Create(removedSet.Guid, removedSet.ModelSearchIds, removedSet.Name, removedSet.EntityCount);
                return true;
            }, () =>
            {
                _selectionSetDataController.Remove(removedSet.Guid);
                return true;
            }).Do());

            // This removal runs after the undo entry has been added.
            _selectionSetDataController.Remove(selectionSet.Guid);
        }
    }
}
