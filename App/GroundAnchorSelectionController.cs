/*
 * Keeps a selected ground anchor exclusive in the shared selection and offers a "Remove Ground
 * Anchor" context action while it is selected. Adding any non-anchor selectable clears the anchor
 * selection, and so does closing the AR view editor. Selecting an anchor with a valid position
 * adds the feature-enforced remove action, and deselecting removes it again.
 */
using System;
using UnityEngine;

public class GroundAnchorSelectionController : IDisposable {
    public readonly IGroundAnchorSelection Selection;
    public readonly ITransformGizmoController TransformGizmo;
    public readonly IArGroundAnchor ArGroundAnchor;
    public readonly IArGroundAnchorView ArGroundAnchorView;
    public readonly ISelectionContextActions SelectionContextActions;
    public readonly IActiveArView ActiveArView;
    public readonly IGroundAnchorDeleteController DeleteController;

    /// <summary>
    /// Holds the action that was last added, so that deselection removes that same instance.
    /// </summary>
    private NamedAction _removeAnchorAction;

    public GroundAnchorSelectionController(
        IGroundAnchorSelection selection,
        ITransformGizmoController transformGizmo,
        IArGroundAnchor arGroundAnchor,
        IArGroundAnchorView arGroundAnchorView,
        ISelectionContextActions selectionContextActions,
        IActiveArView activeArView,
        IGroundAnchorDeleteController deleteController
    ) {
        Selection = selection;
        TransformGizmo = transformGizmo;
        ArGroundAnchor = arGroundAnchor;
        ArGroundAnchorView = arGroundAnchorView;
        ActiveArView = activeArView;
        SelectionContextActions = selectionContextActions;
        DeleteController = deleteController;

        Selection.Base.OnItemAdded += SelectableSelected;
        Selection.AddEvents(AnchorSelected, AnchorDeselected);
        ActiveArView.OnEditorClosed += ClearSelection;
    }

    public void Dispose() {
        // Clearing while the handlers are still attached lets AnchorDeselected take the context
        // action away before unsubscribing.
        ClearSelection();
        Selection.Base.OnItemAdded -= SelectableSelected;
        Selection.RemoveEvents(AnchorSelected, AnchorDeselected);
        ActiveArView.OnEditorClosed -= ClearSelection;
    }

    private void ClearSelection() {
        Selection.Clear();
    }

    private void SelectableSelected(ISelectable selectable) {
        if (selectable is not IArGroundAnchor) {
            ClearSelection();
        }
    }

    private void AnchorSelected(IArGroundAnchor anchor) {
        // Makes the anchor the only content of the shared selection.
        Selection.Base.SetContents(anchor);
        // An anchor without a valid position gets no remove action.
        if (!anchor.Position.Value.IsValid) {
            return;
        }

        _removeAnchorAction = new NamedAction(
            "Remove Ground Anchor",
            () => DeleteController.RequestDelete(ArGroundAnchor, null)
        );
        // The action is passed by ref, so the enforcer can replace it before it is added.
        FeatureEnforcer.Enforce(Features.ArGroundAnchor, ref _removeAnchorAction);
        SelectionContextActions.Add(_removeAnchorAction);
    }

    private void AnchorDeselected(IArGroundAnchor anchor) {
        SelectionContextActions.Remove(_removeAnchorAction);
    }
}
