/*
 * Selects or renames a selection set.
 */
using UnityEngine;

public interface ISelectionSetController
{
    void SelectSet(SelectionSet selectionSet);
    void RenameSet(SelectionSet selectionSet, string label);
}
