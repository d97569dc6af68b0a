/*
 * Binds the gizmo mode settings to inspector toggles in both directions: each setting's change
 * handler sets its toggle, and each toggle's listener writes the setting. Type uses three toggles,
 * one per mode. Each of the other three settings uses a single on/off toggle mapped to a pair of
 * values. OnDestroy removes the setting handlers that Awake registered.
 */
using System;
using RuntimeGizmos;
using UnityEngine;
using UnityEngine.UI;

public class TransformGizmoModeView : MonoBehaviour
{
    [Inject] public readonly ITransformGizmoMode TransformGizmoMode;

    [field: SerializeField] public Toggle MoveToggle { get; private set; } = null!;
    [field: SerializeField] public Toggle RotateToggle { get; private set; } = null!;
    [field: SerializeField] public Toggle PanToggle { get; private set; } = null!;
    [field: SerializeField] public Toggle PivotOrCentreToggle { get; private set; } = null!;
    [field: SerializeField] public Toggle EachOrAllPivotToggle { get; private set; } = null!;
    [field: SerializeField] public Toggle WorldOrLocalSpaceToggle { get; private set; } = null!;

    protected virtual void Awake()
    {
        TransformGizmoMode.Type.InvokeAndRegisterOnValueChangedTo(OnTypeChanged);
        // These listeners act only when a toggle turns on, so a toggle switching off while another
        // takes over writes nothing.
        MoveToggle.onValueChanged.AddListenerOnTrue(() => TransformGizmoMode.Type.Value = TransformType.Move);
        RotateToggle.onValueChanged.AddListenerOnTrue(() => TransformGizmoMode.Type.Value = TransformType.Rotate);
        PanToggle.onValueChanged.AddListenerOnTrue(() => TransformGizmoMode.Type.Value = TransformType.Pan);

        TransformGizmoMode.Pivot.InvokeAndRegisterOnValueChangedTo(OnPivotChanged);
        // On means Pivot and off means Center. In the same way, the next toggle maps on to Each
        // and off to All, and the space toggle maps on to Local and off to World.
        PivotOrCentreToggle.onValueChanged.AddListener(value =>
            TransformGizmoMode.Pivot.Value = value ? TransformPivot.Pivot : TransformPivot.Center);

        TransformGizmoMode.Center.InvokeAndRegisterOnValueChangedTo(OnCenterChanged);
        EachOrAllPivotToggle.onValueChanged.AddListener(value =>
            TransformGizmoMode.Center.Value = value ? CenterType.Each : CenterType.All);

        TransformGizmoMode.Space.InvokeAndRegisterOnValueChangedTo(OnSpaceChanged);
        WorldOrLocalSpaceToggle.onValueChanged.AddListener(value =>
            TransformGizmoMode.Space.Value = value ? TransformSpace.Local : TransformSpace.World);
    }

    protected virtual void OnDestroy()
    {
        TransformGizmoMode.Type.OnValueChangedTo -= OnTypeChanged;
        TransformGizmoMode.Pivot.OnValueChangedTo -= OnPivotChanged;
        TransformGizmoMode.Center.OnValueChangedTo -= OnCenterChanged;
        TransformGizmoMode.Space.OnValueChangedTo -= OnSpaceChanged;
    }


    /// <summary>
    /// Setting isOn raises the toggle's onValueChanged when its state changes, which writes the
    /// same value back to the setting. Types other than Move, Rotate and Pan leave the toggles as
    /// they are.
    /// </summary>
    private void OnTypeChanged(TransformType type)
    {
        switch (type)
        {
            case TransformType.Move:
                MoveToggle.isOn = true;
                break;
            case TransformType.Rotate:
                RotateToggle.isOn = true;
                break;
            case TransformType.Pan:
                PanToggle.isOn = true;
                break;
        }
    }

    private void OnPivotChanged(TransformPivot pivot)
    {
        PivotOrCentreToggle.isOn = pivot == TransformPivot.Pivot;
    }

    private void OnCenterChanged(CenterType center)
    {
        EachOrAllPivotToggle.isOn = center == CenterType.Each;
    }

    private void OnSpaceChanged(TransformSpace space)
    {
        // The test is against World, so any value other than World shows the toggle on.
        WorldOrLocalSpaceToggle.isOn = space != TransformSpace.World;
    }
}
