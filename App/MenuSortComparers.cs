/*
 * Shows the comparers' names as tabs on a sort toggle and keeps CurrentlySelected set to the
 * comparison of the tab given a non-None state. Sort orders the list in place, and does nothing
 * while no comparison is selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuSortComparers : MonoBehaviour
{
    public List<MenuComparer> Comparers { get; } = new();

    [SerializeField] public TBSortToggleTabbed ToggleFilter;

    public readonly EventfulValue<System.Comparison<SelectableMenuItemData>> CurrentlySelected = new();

    public void Sort(List<SelectableMenuItemData> filteredItems)
    {
        if (CurrentlySelected.Value == null)
        {
            return;
        }

        filteredItems.Sort(CurrentlySelected.Value);
    }

    public void SetSortComparers(IEnumerable<MenuComparer> comparers)
    {
        Comparers.Clear();
        Comparers.AddRange(comparers);

        if (Comparers.IsNullOrEmpty())
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);
        }

        List<string> options = new List<string>();
        int startIndex = 0;
        TBSortToggle.SortState startState = TBSortToggle.SortState.Ascending;

        for (int i = 0; i < Comparers.Count; i++)
        {
            options.Add(Comparers[i].Name);
            // The last comparer with a non-None state sets the starting tab; if none has one, tab
            // 0 starts ascending.
            if (Comparers[i].State != TBSortToggle.SortState.None)
            {
                startIndex = i;
                startState = Comparers[i].State;
            }
        }

        ToggleFilter.OnTabChanged += OnTabChanged;
        ToggleFilter.SetOptions(options, startIndex, startState);
    }

    private void OnTabChanged(int index, TBSortToggle.SortState state)
    {
        for (int i = 0; i < Comparers.Count; i++)
        {
            MenuComparer comparer = Comparers[i];
            // Only the chosen tab keeps a state; every other comparer is reset to None.
            comparer.State = i == index ? state : TBSortToggle.SortState.None;

            if (comparer.State != TBSortToggle.SortState.None)
            {
                // A change that leaves every state at None keeps the previous comparison.
                CurrentlySelected.Value = comparer.Comparison;
            }
        }
    }
}
