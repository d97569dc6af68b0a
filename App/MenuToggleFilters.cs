/*
 * Shows a set of named toggle filters as tabs and writes the chosen one into a shared eventful
 * value. Allows then applies that chosen filter to each menu item.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuToggleFilters : MonoBehaviour
{
    public List<ToggleFilter> Filters { get; } = new List<ToggleFilter>();

    [SerializeField] public Transform ContentRoot;
    [SerializeField] public TBToggleTabbed ToggleFilter;
    
    private IEventfulValue<ToggleFilter> _currentFilter;

    public bool Allows(SelectableMenuItemData menuItem, bool allows)
    {
        // Skips the test when an earlier filter already rejected the item or when no filter is
        // selected.
        if (allows && _currentFilter.Value != null)
        {
            allows &= _currentFilter.Value.Filter(menuItem);
        }
        return allows;
    }

    public void SetToggleFilters(IEnumerable<ToggleFilter> filters, IEventfulValue<ToggleFilter> currentlySelected)
    {
        Filters.Clear();
        Filters.AddRange(filters);
        _currentFilter = currentlySelected;

        // With no filters the whole control is hidden and no tab handler is attached.
        if (Filters.IsNullOrEmpty())
        {
            gameObject.SetActive(false);
            return;
        }

        List<string> states = new List<string>();
        int startingIndex = 0;

        for (int i = 0; i < Filters.Count; i++)
        {
            states.Add(Filters[i].Name);
            // Opens the tabs on the filter that is already selected; when none matches, the first
            // tab is used.
            if (Filters[i] == _currentFilter.Value)
            {
                startingIndex = i;
            }
        }

        ToggleFilter.OnTabChanged += OnTabChanged;
        ToggleFilter.SetOptions(states, startingIndex);
    }
    
    private void OnTabChanged(int index)
    {
        // Update current filter based on selection
        for (int i = 0; i < Filters.Count; i++)
        {
            // An index outside the list leaves the current filter unchanged.
            if (i == index)
            {
                _currentFilter.Value = Filters[i];
            }
        }
    }
}
