/*
 * A named predicate over menu items; CreateAllFilter passes every item.
 */
using System;

public class ToggleFilter
{
    public readonly string Name;
    public readonly Func<SelectableMenuItemData, bool> Filter;

    public ToggleFilter(string name, Func<SelectableMenuItemData, bool> filter)
    {
        Name = name;
        Filter = filter;
    }

    public static ToggleFilter CreateAllFilter() => new ToggleFilter("All", (_) => { return true; });

    public static ToggleFilter Create<T>(string name, Func<T, bool> filter) where T : ISelectable
    {
        return new ToggleFilter(name, (item) =>
        {
            var selectable = item.Selectable;
            // Items whose Selectable is null or not a T are rejected without calling filter.
            if (selectable is T selectableTarget)
            {
                return filter(selectableTarget);
            }

            return false;
        });
    }
}
