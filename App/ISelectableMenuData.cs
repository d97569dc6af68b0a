/*
 * Holds a selectable menu's data as observable lists and values: actions, toggle, dropdown and
 * sorter filters, items, loading and content state, and layout support flags.
 */
using System.Collections;
using System.Collections.Generic;

public interface ISelectableMenuData
{
    EventfulList<NamedAction> Actions { get; }
    EventfulList<ToggleFilter> Toggles { get; }
    EventfulList<DropdownFilter> Dropdowns { get; }
    EventfulList<MenuComparer> Sorters { get; }
    EventfulList<SelectableMenuItemData> Items { get; }
    EventfulValue<bool> IsLoading { get; }
    EventfulValue<bool> IsWordFilterEnabled { get; }
    EventfulValue<bool> SupportsGridListMode { get; }
    EventfulValue<bool> SupportsUIResize { get; }
    /// <summary>
    /// Holds one of the toggle filters.
    /// </summary>
    EventfulValue<ToggleFilter> CurrentToggle { get; }
    EventfulValue<WordFilter> WordFilter { get; }
    EventfulValue<string> ContentMessage { get;  }
    EventfulValue<bool> HasContent { get; }

    /// <summary>
    /// Range lookup and scrolling each come as an event plus a method with the same purpose; range
    /// results go into the caller's collection.
    /// </summary>
    event TryGetSelectionRangeDelegate TryGetSelectionRangeEvent;
    bool TryGetSelectionRange(SelectableMenuItemData forItem, ICollection<ISelectable> range);

    event ScrollToItemDelegate OnScrollToItem;
    void ScrollToItem(SelectableMenuItemData item);
}
