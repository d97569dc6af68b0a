/*
 * Hooks the OnItemAdded event of the selection's Base collection and type-checks every added
 * selectable; Dispose detaches that same handler, so call it once the controller is no longer
 * needed.
 */
using System;
using Lorsania;

/// <summary>
/// Keeps the importable selection pure: adding any non-Importable selectable clears it.
/// </summary>
public class ImportableSelectionController : IDisposable
{
    public readonly IImportableSelection ImportableSelection;

    public ImportableSelectionController(IImportableSelection importableSelection)
    {
        ImportableSelection = importableSelection;
        ImportableSelection.Base.OnItemAdded += OnSelectionAdded;
    }
    
    public void Dispose()
    {
        ImportableSelection.Base.OnItemAdded -= OnSelectionAdded;
    }
    
    private void OnSelectionAdded(ISelectable selection)
    {
        if (selection is Importable)
        {
            return;
        }

        // Clear is called on the whole selection instead of removing only the added item.
        ImportableSelection.Clear();
    }
}
