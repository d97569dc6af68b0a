/*
 * Builds a row of sort toggles from a template, one per label. Only the most recently chosen
 * toggle keeps a sort state other than None. A change of index or direction is reported once
 * through OnTabChanged; _currentIndex and _currentState hold the last pair reported.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TBSortToggleTabbed : Selectable
{
    /// <summary>
    /// Starts as an empty delegate, so it can be invoked without checking for subscribers.
    /// </summary>
    public event Action<int, TBSortToggle.SortState> OnTabChanged = (a, b) => {};

    [field: SerializeField]
    public TBSortToggle TemplateToggle { get; private set; }

    private List<TBSortToggle> _toggles = new List<TBSortToggle>();
    private int _currentIndex = -1;
    private TBSortToggle.SortState _currentState;

    public void SetOptions(List<string> labels, int defaultIndex, TBSortToggle.SortState defaultState)
    {
        _toggles.DestroyAllAndClear();

        for (int i = 0; i < labels.Count; i++)
        {
            int index = i; // Local variable for closures
            var toggle = Instantiate(TemplateToggle, transform);
            toggle.SetLabel(labels[i]);
            toggle.State.OnValueChangedTo += (state) => OnToggleValueChanged(index, state);
            _toggles.Add(toggle);
        }

        // The default state is set after the handlers are attached. defaultIndex must be within
        // labels, otherwise the list indexer throws.
        _toggles[defaultIndex].State.Value = defaultState;
    }

    private void OnToggleValueChanged(int index, TBSortToggle.SortState state)
    {
        if (state == TBSortToggle.SortState.None)
        {
            // The loop below resets the other toggles to None, so ignoring None keeps those resets
            // from being reported.
            return; // Ignore None state
        }

        // Clicking the same toggle again to switch direction still counts, because the state
        // differs.
        if (index != _currentIndex || state != _currentState)
        {
            _currentIndex = index;
            _currentState = state;
            for (int i = 0; i < _toggles.Count; i++)
            {
                if (i != index)
                {
                    _toggles[i].State.Value = TBSortToggle.SortState.None;
                }
            }
            OnTabChanged(index, state);
        }
    }
}
