/*
 * Base tree-node row. An optional toggle forwards its on/off changes to the single listener set
 * through SetListener. A click on the label flips the toggle when it is toggleable and
 * interactable. Parent is assigned by TBNodeItemParent when the item is added.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TBNodeItem : MonoBehaviour
{
    [field: SerializeField]
    public Toggle Toggle { get; private set; }

    [field: SerializeField]
    public bool IsToggable { get; private set; } = true;

    [field: SerializeField]
    public TBInputLabel LabelField { get; private set; }

    public TBNodeItem Parent;

    /// <summary>
    /// Holds only one listener; SetListener replaces any earlier one.
    /// </summary>
    private Action<bool> _onSelected;

    protected virtual void Awake()
    {
        if (IsToggable)
        {
            Toggle.enabled = IsToggable;
            Toggle.onValueChanged.AddListener(isOn =>
            {
                _onSelected?.Invoke(isOn);
            });
        }
        if (LabelField == null) return;
        // With double clicks ignored, each click of a double click arrives as a single click and
        // flips the toggle.
        LabelField.IgnoreDoubleClick = true;
        LabelField.OnClicked += ToggleToggle;
    }

    private void ToggleToggle()
    {
        if(IsToggable && Toggle.interactable) Toggle.isOn = !Toggle.isOn;
    }

    public void SetLabel(string label)
    {
        if (LabelField != null)
        {
            LabelField.text = label;
        }
    }

    public void SetListener(Action<bool> onSelected)
    {
        _onSelected = onSelected;
    }

    public virtual void SetInteractable(bool isSelected)
    {
        if(IsToggable) Toggle.SetInteractable(isSelected);
    }
}
