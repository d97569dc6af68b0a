/*
 * A list row that shows one dropdown option as a label with a toggle. Switching the toggle on runs
 * the action set by SetOnClick. Clear resets the action, text and toggle before a recycled row is
 * reused.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SearchableDropdownItem : RecyclingListViewItem
{
    [SerializeField]
    private TextMeshProUGUI _label;

    [SerializeField]
    private Toggle _toggle;

    private Action _onClick;

    private void Awake()
    {
        _toggle.onValueChanged.SetListener(isOn =>
        {
            SetIsSelected(isOn);
            if (isOn) _onClick?.Invoke();
        });
    }

    public void Clear()
    {
        _onClick = null;
        SetText(null);
        SetIsSelected(false);
    }

    public void SetText(string text)
    {
        _label.text = text;
    }

    public void SetIsSelected(bool isSelected)
    {
        _toggle.isOn = isSelected;
    }

    public void SetOnClick(Action onClick)
    {
        _onClick = onClick;
    }
}
