/*
 * Shared inspector logic for one selected shape, with concrete subclasses supplying how shapes are
 * created, edited and reacted to. ProvideData first settles the previous selection, re-enabling
 * its objects and prompting to save unapplied edits, then binds the name, colour and subclass
 * field providers to the new single shape. Field edits are mirrored into an active tool's shape,
 * and CheckForDifferences keeps the Apply and Revert actions enabled only while bound values
 * differ or the shape geometry was edited. Apply creates shapes that have no GUID and edits the
 * rest. OnShapeCreated and OnShapeEdited are called back afterwards to reselect new shapes and to
 * warn about concurrent edits.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

using System.Collections.Generic;
using Deets;
using Lorsania.Builder;
using VALVIDEX;

public abstract class ShapeInspectorDataProvider<TInspectorData, TShape> : IInspectorDataProvider where TInspectorData : ShapeInspectorData, new() where TShape : IShapeData
{
    public readonly IToolController ToolController;
    public readonly IShapeSelection Selection;
    public Feature Feature => Features.Shapes;

    protected FieldDataProvider<TShape, string> NameProvider { get; private set; }
    protected FieldDataProvider<TShape, Color32> ColorProvider { get; private set; }

    protected IFieldDataProvider<TShape>[] FieldProviders { get; private set; }
    protected List<TShape> Shapes { get; private set; }
    protected TInspectorData InspectorData { get; private set; }
    protected bool HasEditedShape { get; private set; }

    public IShapeFieldData ShapeFieldData { get; private set; }

    /// <summary>
    /// GUIDs returned by CreateShape, kept so OnShapeCreated can select only shapes created through
    /// this inspector.
    /// </summary>
    private readonly HashSet<string> NewlyCreatedShapeGUIDs = new();

    public ShapeInspectorDataProvider(IToolController toolController, IShapeSelection selection)
    {
        ToolController = toolController;
        Selection = selection;
        NameProvider = new(shape => shape.Name, (shape, value) => shape.Name = value);
        ColorProvider = new(shape => shape.Color.ToColor32(), (shape, value) => shape.Color = value.ToVBColor32());
    }

    /// <summary>
    /// A NamedAction with a null Action is how Apply and Revert are shown as unavailable.
    /// </summary>
    private NamedAction _applyAction = new("Apply", null);
    private NamedAction _revertAction = new("Revert", null);
    protected void SetFieldProviders(params IFieldDataProvider<TShape>[] providers) => FieldProviders = providers;

    protected abstract void OnShapeChanged();
    protected abstract string CreateShape(TShape shape);
    protected abstract void EditShape(TShape shape);

    public void ProvideData(InspectorData data)
    {
        // Objects of the previous shapes are re-enabled before Shapes is replaced.
        OnIsEditingChanged(false);
        if (HasValidChange())
        {
            HandleUnselectedWithChanges();
            Shapes = null;
        }

        // Data is only gathered for exactly one target that converts to TShape; otherwise the
        // stored state is cleared.
        if (data.Targets.Count == 1 && data.Targets.TryConvertAll(out List<TShape> shapes))
        {
            GatherData(data.GetOrCreate<TInspectorData>(), shapes);
        }
        else
        {
            InspectorData = null;
            Shapes = null;
        }
    }

    /// <summary>
    /// Returns false when nothing is bound, when the feature is not writable or when no bound field
    /// differs from its shape.
    /// </summary>
    private bool HasValidChange() => Feature.CanWrite && !Shapes.IsNullOrEmpty() && FieldProviders.IsAnyBoundValueDifferent(Shapes);

    protected virtual void GatherData(TInspectorData data, List<TShape> shapes)
    {
        InspectorData = data;
        Shapes = shapes;

        GatherToolData(data, shapes);

        NameProvider.BindTo(shapes, data.Name.Value.Text, OnFieldChanged);
        ColorProvider.BindTo(shapes, data.Color, OnFieldChanged);

        // Readonly marks for name, shape and colour are added only when Enforce returns an object.
        Feature.Enforce(data)?.AddReadonly(nameof(data.Name)).AddReadonly(nameof(data.Shape)).AddReadonly(nameof(data.Color));
        OnShapeChanged();
        // Runs after binding so an active tool picks up the bound values and the Apply and Revert
        // actions are refreshed.
        OnFieldChanged();
    }

    protected void OnFieldChanged()
    {
        // When the current tool is editing a TShape, the inspector values are copied into it and
        // the tool is told to redraw.
        if (ToolController.CurrentTool?.Shape is TShape toolShape)
        {
            OnFieldChangedWithActiveTool(toolShape);
            ToolController.CurrentTool.OnShapeChanged();
        }
        CheckForDifferences();
    }

    protected virtual void OnFieldChangedWithActiveTool(TShape toolShape)
    {
        if (InspectorData.Name.Value.Text.Value.TryGetValue(out string name))
        {
            toolShape.Name = name;
        }
        if (InspectorData.Color.Value.TryGetValue(out Color32 color))
        {
            toolShape.Color = color.ToVBColor32();
        }
    }

    private void GatherToolData(TInspectorData data, List<TShape> shapes)
    {
        HasEditedShape = false;
        ShapeFieldData = data.Shape.Value;
        if (shapes.TryGetOnlyOne(out TShape shape))
        {
            ShapeFieldData.Shape.Value = shape;
            // IsEditing is set to false before Apply because Apply does nothing while editing is
            // on.
            ShapeFieldData.Shape.OnValueChanged += () => { HasEditedShape = true; ShapeFieldData.IsEditing.Value = false; Apply(); OnShapeChanged(); CheckForDifferences(); };
            // A shape without a GUID and with no tool running is an unsaved new shape, so it opens
            // straight into edit mode.
            if (ToolController.CurrentTool == null && string.IsNullOrEmpty(shape.GUID))
            {
                ShapeFieldData.IsEditing.Value = true;
                ShapeFieldData.IsEditing.OnValueChangedTo += OnStopEditing;
            }
            ShapeFieldData.IsEditing.OnValueChangedTo += OnIsEditingChanged;
            NewlyCreatedShapeGUIDs.Clear();
        }
        else
        {
            ShapeFieldData.Shape.Value = null;
        }
    }

    private void CheckForDifferences()
    {
        // While editing is on, changes are never reported, so Apply and Revert stay disabled until
        // editing ends.
        bool hasChanges = HasEditedShape || FieldProviders.IsAnyBoundValueDifferent(Shapes);
        if (ShapeFieldData.IsEditing.Value)
        {
            hasChanges = false;
        }
        _applyAction = _applyAction.WithAction(hasChanges ? Apply : null);
        Feature.Enforce(ref _applyAction);
        _revertAction = _revertAction.WithAction(hasChanges ? Revert : null);
        Feature.Enforce(ref _revertAction);
        InspectorData.Actions.SetContents(_applyAction, _revertAction);
    }

    private void Apply()
    {
        if (ShapeFieldData.IsEditing.Value) return;
        if (Shapes != null)
        {
            foreach (var shape in Shapes)
            {
                // A shape with no GUID is created only after its geometry was edited, copying the
                // edited shape first; shapes with a GUID are edited in place.
                if (string.IsNullOrEmpty(shape.GUID))
                {
                    if (HasEditedShape)
                    {
                        shape.CopyFrom(ShapeFieldData.Shape.Value);
                        string guid = CreateShape(shape);
                        NewlyCreatedShapeGUIDs.Add(guid);
                    }
                }
                else
                {
                    EditShape(shape);
                }
            }
        }
        HasEditedShape = false;
        DeselectNewShapes();
        CheckForDifferences();
    }

    private void DeselectNewShapes()
    {
        // Removes unsaved shapes, those with no GUID, from the selection.
        Selection.RemoveWhere(selectable => selectable is TShape shape && string.IsNullOrEmpty(shape.GUID));
    }

    private void OnStopEditing(bool isEditing)
    {
        // Turning editing on pushes the current field values into the shape being edited; turning
        // it off cancels a shape tool and drops unsaved shapes from the selection.
        if (isEditing)
        {
            OnFieldChangedWithActiveTool((TShape)ShapeFieldData.Shape.Value);
        }
        else
        {
            if (ToolController.CurrentTool?.Shape is TShape)
            {
                ToolController.CancelTool();
            }
            DeselectNewShapes();
        }
    }

    protected virtual void OnIsEditingChanged(bool isEditing)
    {
        if (Shapes.IsNullOrEmpty()) return;
        foreach (var shape in Shapes)
        {
            // Shape objects are hidden while editing and shown again otherwise.
            shape.Object.SetTemporaryEnabledSafe(!isEditing);
        }
    }

    private void Revert()
    {
        // Revert rewrites the inspector fields from the shapes' current values, then refreshes the
        // actions.
        FieldProviders.TryApplyMixedValues(Shapes);
        CheckForDifferences();
    }

    protected void OnShapeCreated(TShape shape)
    {
        // Remove succeeds only for GUIDs recorded in Apply, so shapes created elsewhere are not
        // selected; the selection is added through DelayCall.
        if (NewlyCreatedShapeGUIDs.Remove(shape.GUID))
        {
            DelayCall.AddUnique(() => Selection.Add(shape));
        }
    }

    protected void OnShapeEdited(TShape shape)
    {
        if (!Selection.Contains(shape))
        {
            return;
        }

        Selection.InvokeCollectionModified();
        if (InspectorData != null) CheckForDifferences();

        // The popup appears only when there are pending local changes or the active tool is
        // editing this same shape.
        if (_applyAction.Action == null && ToolController.CurrentTool?.Shape.GUID != shape.GUID)
        {
            return;
        }
        var popup = IPopupFactory<IUserInputView>.Create();
        popup.Title = "Shape Modified";
        popup.AddMultiLineTextField($"The shape you're editing ({shape.Name}) has been modified by another user.\n- Continue Editing to overwrite the other user's changes when you're done.\n- Discard Changes to cancel editing and let the other user's changes take effect.");
        popup.AddButton("Continue Editing", ContinueEditing);
        popup.AddCancelButton("Discard Changes", () =>
        {
            Revert();
            ToolController.CancelTool();
        });

        void ContinueEditing() { }
    }

    private IUserInputView _userInputView;
    private void HandleUnselectedWithChanges()
    {
        // Only one save prompt is open at a time; the OnClose handler clears the field again.
        if (_userInputView != null) return;
        List<TShape> pendingShapes = new();
        foreach (var shape in Shapes)
        {
            // Only shapes that already have a GUID are offered for saving.
            if (!string.IsNullOrEmpty(shape.GUID))
            {
                pendingShapes.Add(shape);
            }
        }
        if (pendingShapes.IsNullOrEmpty()) return;
        _userInputView = IPopupFactory<IUserInputView>.Create();
        _userInputView.Title = "Unsaved Shape Changes";
        _userInputView.AddMultiLineTextField($"Do you want to save your changes?");
        _userInputView.AddButton("Save", SaveChanges);
        _userInputView.AddButton("Discard", DiscardChanges);
        _userInputView.OnClose += () => _userInputView = null;

        void SaveChanges()
        {
            foreach (var shape in pendingShapes)
            {
                EditShape(shape);
            }
        }
        void DiscardChanges() { }
    }
}
