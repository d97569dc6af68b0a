/*
 * Shows a shape field's description and an edit button, bound to an IShapeFieldData whose
 * IsEditing flag drives the tool. Clicking the button toggles IsEditing. Turning it on starts the
 * shape tool and remembers the shape it works on. Turning it off cancels that tool if it is still
 * current and shows the stored shape again. When the tool finishes, editing is switched off before
 * the new shape is forced into the data.
 */
using System;
using Deets;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ShapeFieldView : FieldView<IShapeFieldData>
{
    private IToolController _toolController;
    private IShapeData _editingShape;

    [field: SerializeField]
    public Button EditShapeButton { get; private set; }

    [field: SerializeField]
    public Selectable PickerLabel { get; private set; }

    [field: SerializeField]
    public TMP_Text ButtonText { get; private set; }

    [field: SerializeField]
    public TMP_Text DescriptionText { get; private set; }

    [field: SerializeField]
    public PopupMessage Error { get; private set; }

    public string Description { get => DescriptionText.text; set => DescriptionText.text = value; }
    public override bool HasError => Error.HasMessage;

    private void ShowDescription(IShapeData shape)
    {
        // A missing shape, or one with no description, shows the italic create prompt.
        if (shape?.GetDescription() == null)
        {
            DescriptionText.fontStyle = FontStyles.Italic;
            Description = "Create a shape...";
            ButtonText.text = "Create";
        }
        else
        {
            DescriptionText.fontStyle = FontStyles.Normal;
            Description = shape.GetDescription();
            ButtonText.text = "Edit";
        }
    }

    private void ShowDescriptionEditing()
    {
        DescriptionText.fontStyle = FontStyles.Italic;
        Description = "Editing...";
        ButtonText.text = "Cancel";
    }

    public void SetError(string error)
    {
        Error.Message = error;
    }

    public override bool FieldIsInteractable
    {
        set
        {
            base.FieldIsInteractable = value;
            EditShapeButton.SetInteractable(base.FieldIsInteractable);
            PickerLabel.SetInteractable(base.FieldIsInteractable);
        }
    }

    protected override void Awake()
    {
        // Removing the listener before adding it keeps only one listener if Awake runs again.
        EditShapeButton.onClick.RemoveListener(ToggleIsEditing);
        EditShapeButton.onClick.AddListener(ToggleIsEditing);

        base.Awake();
    }

    private void ToggleIsEditing()
    {
        Value?.IsEditing.Toggle();
    }

    protected override void OnValueChangedFrom(IShapeFieldData from)
    {
        if (from == null)
        {
            return;
        }

        // Unbinding from the previous data stops its later changes from reaching this view.
        from.Shape.UnBindTo(ShowDescription);
        from.IsEditing.UnBindTo(EditShape);
        from.Error.UnBindTo(SetError);

        CancelTool();
    }

    protected override void OnValueChangedTo(IShapeFieldData to)
    {
        if (to == null)
        {
            return;
        }

        to.Shape.BindTo(ShowDescription);
        to.Error.BindTo(SetError);
        to.IsEditing.BindTo(EditShape);
    }

    private void EditShape(bool activate)
    {
        // The tool controller is obtained through the injector here, when editing is toggled,
        // rather than at construction.
        Injector.Resolve(ref _toolController);

        if (EventSystem.current != null)
        {
            // Deselects whichever UI element has focus, such as the edit button that was just
            // clicked.
            EventSystem.current.SetSelectedGameObject(null);
        }

        // Cancel editing
        if (!activate)
        {
            // Cancel tool, if still editing.
            if (_toolController.CurrentTool != null && _toolController.CurrentTool.Shape == _editingShape)
            {
                _toolController.CancelTool();
            }

            ShowDescription(Value.Shape.Value);
            return;
        }

        // Started editing
        if (_toolController.CurrentTool != null && _toolController.CurrentTool.Shape == _editingShape)
        {
            return; // no change
        }

        // If starting the tool throws, the exception is logged against this component. IsEditing
        // stays true and the description does not switch to the editing text.
        try
        {
            Value.SetTool(_toolController, OnToolDone, CancelTool);
            // Records the shape of whichever tool became current, or null if none did.
            _editingShape = _toolController.CurrentTool?.Shape;
            ShowDescriptionEditing();
        }
        catch (Exception e)
        {
            Debug.LogException(e, this);
        }
    }

    private void OnToolDone(IShapeData shape)
    {
        // Setting IsEditing to false first runs the bound EditShape(false) path, and only then is
        // the new shape stored in the data.
        CancelTool();
        Value.Shape.ForceSetValue(shape);
    }

    public void CancelTool()
    {
        Value.IsEditing.Value = false;
    }

    protected virtual void OnDisable()
    {
        // Disabling the view while its own tool is active ends editing.
        if (_toolController != null && _toolController.CurrentTool?.Shape == _editingShape)
        {
            CancelTool();
        }
    }
}
