/*
 * Builds a tab row of toggles from a template, one per label, and keeps at most one toggle on.
 * _currentIndex records the selected tab, and OnTabChanged reports it. Only a toggle turning on at
 * a new index counts as a change; the other toggles are turned off without notification.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TBToggleTabbed : Selectable
{
    public event Action<int> OnTabChanged = (a) => {};

    [field: SerializeField]
    public TBToggle TemplateToggle { get; private set; }

    private List<TBToggle> _toggles = new List<TBToggle>();
    private int _currentIndex = -1;

    public void SetOptions(IList<string> labels, int defaultIndex = 0)
    {
        foreach (var toggle in _toggles)
        {
            Destroy(toggle.gameObject);
        }
        _toggles.Clear();

        for (int i = 0; i < labels.Count; i++)
        {
            var toggle = Instantiate(TemplateToggle, transform);
            toggle.SetLabel(labels[i]);
            // Set without notification so no handler runs while the row is still being built.
            toggle.SetIsOnWithoutNotify(i == defaultIndex);
            int index = i; // Local variable for closures
            toggle.onValueChanged.AddListener((isOn) => OnToggleValueChanged(isOn, index));
            _toggles.Add(toggle);
        }

        // defaultIndex must be within labels. The default toggle is already on from the loop, so
        // the change is announced directly. _currentIndex is set afterwards, so a later click on
        // the same tab does nothing.
        _toggles[defaultIndex].isOn = true;
        OnTabChanged(defaultIndex);
        _currentIndex = defaultIndex;
    }

    /// <summary>
    /// Applies interactability to the row itself and to every child toggle.
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        this.interactable = interactable;
        this.UpdateColours();

        foreach (var toggle in _toggles)
        {
            toggle.SetInteractable(interactable);
        }
    }

    private void OnToggleValueChanged(bool isOn, int index)
    {
        // Off events and repeat selections of the current tab are ignored.
        if (isOn && index != _currentIndex)
        {
            _currentIndex = index;
            for (int i = 0; i < _toggles.Count; i++)
            {
                if (i != _currentIndex)
                {
                    _toggles[i].SetIsOnWithoutNotify(false);
                }
            }
            OnTabChanged(index);
        }
    }
}
