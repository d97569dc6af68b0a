/*
 * Cycles one label through a list of string options using left and right buttons. CurrentIndex is
 * the only selection state. Every change goes through UpdateLabel, which shows the option, raises
 * OnIndexChanged unless told not to, and sets whether each button can be clicked. With IsMinMax
 * the buttons stop at the ends; otherwise clicks wrap around. The buttons are wired in Awake.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TBToggleMulti : Selectable
{
    public event Action<int> OnIndexChanged;

    [field: SerializeField]
    public Button LeftButton { get; private set; }

    [field: SerializeField]
    public Button RightButton { get; private set; }

    [field: SerializeField]
    public TMP_Text Label { get; private set; }

    [field: SerializeField]
    public bool IsMinMax { get; private set; }

    public bool HasOptions => _options.Count > 0;

    public int CurrentIndex { get; private set; }

    private List<string> _options = new List<string>();

    protected override void Awake()
    {
        base.Awake();

        LeftButton.onClick.AddListener(OnLeftButtonClicked);
        RightButton.onClick.AddListener(OnRightButtonClicked);
    }

    private void OnLeftButtonClicked()
    {
        // For example, with 3 options, index 0 becomes -1 and wraps to 2. With IsMinMax, the left
        // button is disabled at 0, so the wrap is only reached without it.
        CurrentIndex--;
        if (CurrentIndex < 0)
        {
            CurrentIndex = _options.Count - 1; // Wrap around
        }
        UpdateLabel();
    }

    private void OnRightButtonClicked()
    {
        CurrentIndex++;
        // For example, with 3 options, index 2 becomes 3 and wraps to 0.
        if (CurrentIndex >= _options.Count)
        {
            CurrentIndex = 0; // Wrap around
        }
        UpdateLabel();
    }

    private void UpdateLabel(bool notify = true)
    {
        // An index outside the options leaves the label unchanged and raises no event, but button
        // states are still updated.
        if (CurrentIndex >= 0 && CurrentIndex < _options.Count)
        {
            Label.text = _options[CurrentIndex];
            if (notify)
            {
                OnIndexChanged?.Invoke(CurrentIndex);
            }
        }

        // If not in min-max the buttons are always interactable
        LeftButton.SetInteractable(!IsMinMax || CurrentIndex > 0);
        RightButton.SetInteractable(!IsMinMax || CurrentIndex < _options.Count - 1);
    }

    public void SetOptions(int defaultIndex, params string[] newOptions)
    {
        _options = newOptions.ToListNew();
        // The default is clamped into range; for example, 7 with 3 options becomes 2.
        CurrentIndex = Mathf.Clamp(defaultIndex, 0, _options.Count - 1);
        UpdateLabel();
    }

    public void SetValue(int newIndex)
    {
        // Notifies even when the index does not change.
        CurrentIndex = Mathf.Clamp(newIndex, 0, _options.Count - 1);
        UpdateLabel();
    }

    public void SetValueWithoutNotify(int newIndex)
    {
        CurrentIndex = Mathf.Clamp(newIndex, 0, _options.Count - 1);
        // Same as SetValue but raises no OnIndexChanged, for syncing the control from outside
        // state.
        UpdateLabel(false);
    }
}
