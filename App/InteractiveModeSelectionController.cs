/*
 * Watches the interactive toggle selection and asks the menu data to switch the toggles off when
 * the selection becomes empty. Every change is then routed through the pointer tool cancel helper.
 * Disposal clears the selection before unsubscribing.
 */
using System;

/// <summary>
/// Controller of <see cref="IInteractiveModeSelection"/>
/// </summary>
public class InteractiveModeSelectionController : IDisposable
{
    /// <summary>
    /// Selection of interactive mode elements
    /// </summary>
    public readonly IInteractiveModeSelection Selection;

    public readonly IInteractiveMenuData Data;

    public InteractiveModeSelectionController(
        IInteractiveModeSelection selection,
        IInteractiveMenuData data)
    {
        Selection = selection;
        Data = data;
        Selection.OnCollectionModified += TryOnSelectionChanged;
    }

    public void Dispose()
    {
        Selection.Clear();
        Selection.OnCollectionModified -= TryOnSelectionChanged;
    }

    private void TryOnSelectionChanged()
    {
        // A reset fires only for an empty selection; a change that leaves items selected skips it
        // here.
        if (Selection.Count == 0)
        {
            Data.ResetToggles();
        }
        
        PointerTools.TryCancelTool(OnSelectionChanged, ResetToggles);
    }

    private void ResetToggles() => Data.ResetToggles();

    private IPointerTool OnSelectionChanged() => null;
}
