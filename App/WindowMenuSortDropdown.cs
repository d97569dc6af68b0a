/*
 * Reorders window menu items from a dropdown: A to Z, Z to A, or a workflow order set by hand. The
 * chosen index is a static local preference bound to the dropdown, so all instances share it and
 * it persists between sessions. Each change rearranges Items and rewrites their sibling indices to
 * match. In the editor, OnValidate collects the child items and keeps WorkflowOrder in step with
 * them.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class WindowMenuSortDropdown : MonoBehaviour
{
    public readonly struct SortFunction
    {
        public readonly string Name;
        public readonly Comparison<WindowMenuItem> Comparison;

        public SortFunction(string name, Comparison<WindowMenuItem> comparison)
        {
            Name = name;
            Comparison = comparison;
        }
    }

    /// <summary>
    /// Static, so it is shared by all instances. It is stored under "TabMenuSortMode" and defaults
    /// to 0, the A to Z order.
    /// </summary>
    public static readonly EventfulValue<int> SortModeIndex = LocalPrefs.Int.Get("TabMenuSortMode", 0);

    /// <summary>
    /// The position of each entry is its dropdown index. Index 2 has no comparison and is handled
    /// separately in ApplySort.
    /// </summary>
    public static readonly SortFunction[] SortFunctions = new SortFunction[]
    {
        new("A-Z", CompareNames),
        new("Z-A", CompareNamesReversed),
        new("Work", null)
    };

    [field: SerializeField]
    public TMP_Dropdown Dropdown { get; private set; }

    [field: SerializeField]
    public WindowMenuItem[] Items { get; private set; }

    [field: SerializeField]
    public WindowMenuItem[] WorkflowOrder { get; private set; }

    protected virtual void OnValidate()
    {
        if (Dropdown == null)
        {
            Dropdown = GetComponentInChildren<TMP_Dropdown>();
        }

        Items = GetComponentsInChildren<WindowMenuItem>();
        // WorkflowOrder is rebuilt only when missing or when its length differs from Items, so a
        // hand-edited order of the same length is kept.
        if (WorkflowOrder == null || WorkflowOrder.Length != Items.Length)
        {
            var list = new List<WindowMenuItem>(WorkflowOrder ?? Array.Empty<WindowMenuItem>());
            // Runs backwards so RemoveAt does not skip entries. It drops nulls and items that are
            // no longer children, keeping the order of the rest.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                var item = list[i];
                if (item == null || Array.IndexOf(Items, item) < 0)
                {
                    list.RemoveAt(i);
                }
            }
            // New items are added at the end in hierarchy order. For example, WorkflowOrder [C, A]
            // with Items [A, B, C] becomes [C, A, B].
            for (int i = 0; i < Items.Length; i++)
            {
                var item = Items[i];
                if (!list.Contains(item))
                {
                    list.Add(item);
                }
            }
            WorkflowOrder = list.ToArray();
        }
    }

    protected virtual void Awake()
    {
        Dropdown.ClearOptions();

        for (int i = 0; i < SortFunctions.Length; i++)
        {
            Dropdown.options.Add(new TMP_Dropdown.OptionData(SortFunctions[i].Name));
        }

        Dropdown.Bind(SortModeIndex);

        // Applies the saved index immediately, and again on every later change.
        SortModeIndex.InvokeAndRegisterOnValueChangedTo(ApplySort);
    }

    protected virtual void OnDestroy()
    {
        Dropdown.UnBind(SortModeIndex);

        SortModeIndex.OnValueChangedTo -= ApplySort;
    }

    private void ApplySort(int index)
    {
        // Copies the workflow order into Items, so the next name sort starts from that
        // arrangement.
        if (index == 2)
        {
            Array.Copy(WorkflowOrder, Items, Items.Length);
        }
        else
        {
            var comparison = SortFunctions[index].Comparison;
            // Array.Sort with a Comparison is not stable, so items with equal names may swap
            // places.
            Array.Sort(Items, comparison);
        }

        for (int i = 0; i < Items.Length; i++)
        {
            if (Items[i] != null)
            {
                // Places each item at position i among its siblings, so the on-screen order
                // matches the array.
                Items[i].transform.SetSiblingIndex(i);
            }
        }
    }

    private static int CompareNames(WindowMenuItem a, WindowMenuItem b)
    {
        // Uses string.CompareTo, which compares by the current culture.
        return a.Name.text.CompareTo(b.Name.text);
    }

    private static int CompareNamesReversed(WindowMenuItem a, WindowMenuItem b)
    {
        return b.Name.text.CompareTo(a.Name.text);
    }
}
