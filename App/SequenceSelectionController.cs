/*
 * Keeps the sequence selection consistent. It clears the selection when a selected sequence is
 * removed from the data, and when anything other than a Sequence is added. The handlers are
 * attached in the constructor and must be detached with Dispose.
 */
using System;
using System.Collections.Generic;

public class SequenceSelectionController : IDisposable {
    public readonly ISequenceSelection Selection;
    public readonly ISequencesDataController DataController;

    public SequenceSelectionController (ISequenceSelection selection, ISequencesDataController dataController) {
        Selection = selection;
        DataController = dataController;

        Selection.Base.OnItemAdded += OnSelectionAdded;
        DataController.Sequences.OnItemRemoved += OnDataRemoved;
    }

    public void Dispose () {
        Selection.Base.OnItemAdded -= OnSelectionAdded;
        DataController.Sequences.OnItemRemoved -= OnDataRemoved;
    }

    private void OnDataRemoved (KeyValuePair<string, Sequence> sequencePair) {
        if (Selection.Contains(sequencePair.Value)) {
            Selection.Clear();
        }
    }

    void OnSelectionAdded (ISelectable selection) {
        // Adding any non-Sequence item clears the whole selection, so only sequences can stay
        // selected.
        if (selection is not Sequence) {
            Selection.Clear();
        }
    }
}
