/*
 * Pairs a display name with an ascending comparison of menu items and a descending one. The
 * Comparison property picks between them from the current sort State, and any other state throws.
 * When no descending comparison is given, the ascending result is negated.
 */
using UnityEngine;
using System;

public class MenuComparer
{
    public TBSortToggle.SortState State;
    public readonly string Name;
    
    private readonly Comparison<SelectableMenuItemData> _comparison;
    private readonly Comparison<SelectableMenuItemData> _negativeComparison;
    public Comparison<SelectableMenuItemData> Comparison
    {
        get
        {
            return State switch
            {
                TBSortToggle.SortState.Ascending => _comparison,
                TBSortToggle.SortState.Descending => _negativeComparison,
                _ => throw Unhandled.GetUnhandledException(State)
            };
        }
    }

    public MenuComparer(string name, Comparison<SelectableMenuItemData> comparison, Comparison<SelectableMenuItemData> negativeComparison = null)
    {
        Name = name;
        _comparison = comparison;
        _negativeComparison = negativeComparison ?? ((a, b) => { return -comparison(a, b); });
    }

    public static MenuComparer CreateNameComparer() => new MenuComparer("A-Z", (a, b) => { return NaturalComparer.Compare(a.Name, b.Name); });

    public static MenuComparer Create<T>(string name, Comparison<T> comparison)
    {
        // The casts throw InvalidCastException when an item's Selectable is not a T.
        return new MenuComparer(name, (a, b) => { return comparison((T)a.Selectable, (T)b.Selectable); });
    }
}
