using JetBrains.Annotations;
using System;
using UnityEngine;
using VALVIDEX;

/// <summary>
/// Owns the single active shape tool and the edit-mode gizmo layer that goes with it, and sends the
/// finished shape or the cancellation to the caller's callbacks.
/// </summary>
public class ToolController : IToolController
{
    public readonly ITransformGizmoController TransformGizmoController;

    // Current tool
    public ShapeTool CurrentTool { get; private set; }
    public IShapeObject CurrentShapeObject { get; private set; }

    // On tool completed/cancel actions
    private Action<IShapeData> _onToolCompleted;
    private Action _onToolCanceled;

    // Edit mode
    public bool EditMode { get; private set; }
    private TransformGizmoController.Layer _transformGizmoLayer;

    public ToolController([NotNull] ITransformGizmoController transformGizmoController)
    {
        TransformGizmoController = transformGizmoController;
        // The constructor calls ExitEditMode, so the selector begins in its default mode and no
        // gizmo layer exists yet.
        ExitEditMode();
    }

    private void EnterEditMode()
    {
        EditMode = true;
        _transformGizmoLayer = TransformGizmoController.CreateLayer();
    }

    private void ExitEditMode()
    {
        EditMode = false;
        {
            // Select multi-select instead of single-select when leaving edit mode
            MarqueeSelector.ActivateDefaultMode();
        }

        if (_transformGizmoLayer != null)
        {
            TransformGizmoController.RemoveLayer(_transformGizmoLayer);
            _transformGizmoLayer = null;
        }
    }

    /// <summary>
    /// Sets the current editor to the given tool mode
    /// </summary>
    /// <typeparam name="TTool">The tool type.</typeparam>
    /// <param name="shape">An <see cref="IShapeData"/> to modify.</param>
    /// <param name="onDone">An <see cref="Action"/> to execute once the tool is done.</param>
    /// <param name="onCancel">An <see cref="Action"/> to execute if the tool was cancelled.</param>
    /// <param name="isOn">If true, a tool of <typeparamref name="TTool"/> will be on. If false, the current tool will be disabled.</param>
    public void SetShapeTool<TTool, TShape>(Action<TShape> onDone, Action onCancel = null, TShape shape = null, bool isOn = true)
        where TTool : ShapeTool, new()
        where TShape : class, IShapeData, new()
    {
        // When isOn is false, the current tool is cancelled and no new tool is created.
        if (isOn == false)
        {
            // Cancel current tool
            CancelTool();
            return;
        }

        // Disable the shape to edit
        CurrentShapeObject = shape?.Object;
        // The shape being edited is hidden during editing, so only the tool's preview of it is
        // shown.
        CurrentShapeObject?.SetTemporaryEnabledSafe(false);

        // Enable the tool
        PointerTools.TrySelectTool(CancelTool, () =>
        {
            SceneView.Open();
            var tool = new TTool();
            tool.Initialise(shape);
            CurrentTool = tool;

            // The completed shape is cast back to TShape, so the tool must finish with a shape of
            // that same type.
            _onToolCompleted = completedShape => onDone((TShape)completedShape);
            _onToolCanceled = onCancel;

            EnterEditMode();
            return CurrentTool;
        }, onCancel);
    }

    // Tool
    public void CancelTool()
    {
        CompleteTool(null);
    }

    /// <summary>
    /// A null result means the tool was cancelled, and only onCancel is called in that case.
    /// </summary>
    public void CompleteTool(IShapeData result)
    {
        // Re-enable the edited shape
        CurrentShapeObject?.SetTemporaryEnabledSafe(true);
        CurrentShapeObject = null;

        // Edit mode is exited and the pointer tool released even when there is no current tool, so
        // calling this twice is harmless.
        ExitEditMode();
        PointerTools.ReleaseCurrentTool(CurrentTool);
        // The tool is disposed before the callbacks run, so the callbacks always see CurrentTool
        // as null.
        if (CurrentTool != null)
        {
            DisableCurrentTool();
            if (result != null)
            {
                _onToolCompleted?.Invoke(result);
            }
            else
            {
                _onToolCanceled?.Invoke();
            }
        }
    }

    private void DisableCurrentTool()
    {
        CurrentTool.Dispose();
        CurrentTool = null;
    }
}
