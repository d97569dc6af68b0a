/*
 * Watches changes to the XR toggle selection and resets the shared XR data when the selection
 * empties while XR mode is inactive. It subscribes in its constructor, and Dispose clears the
 * selection and unsubscribes.
 */
using System;
using Zenject;
using VALVIDEX.Placement;

public class XRModeSelectionController : IDisposable
{
    public readonly IXRModeSelection Selection;

    public readonly IXRModeData Data;

    /// <summary>
    /// Tracks xr mode selections.
    /// </summary>
    public XRModeSelectionController(IXRModeSelection selection, IXRModeData data)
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
        // An emptied selection during active XR mode is left alone, so a running session is not
        // reset by deselection.
        if (Selection.Count == 0 && !Data.XRModeActive)
        {
            ResetToggle();
        }

        PointerTools.TryCancelTool(OnSelectionChanged, ResetToggle);
    }

    private void ResetToggle()
    {
        Data.Reset();
    }

    private IPointerTool OnSelectionChanged() => null;
}
