/*
 * Holds the state shared between a menu's controller and its view. This covers the lists of
 * actions, filters, sorters and items, plus flags and messages, each as an eventful value the view
 * subscribes to. Range lookup and scrolling are forwarded as events to whichever view has
 * subscribed.
 */
using System.Collections.Generic;

public class SelectableMenuData : ISelectableMenuData
{
    public EventfulList<NamedAction> Actions { get; } = new EventfulList<NamedAction>();
    public EventfulList<ToggleFilter> Toggles { get; } = new EventfulList<ToggleFilter>();
    public EventfulList<DropdownFilter> Dropdowns { get; } = new EventfulList<DropdownFilter>();
    public EventfulList<MenuComparer> Sorters { get; } = new EventfulList<MenuComparer>();
    public EventfulList<SelectableMenuItemData> Items { get; } = new EventfulList<SelectableMenuItemData>();

    public EventfulValue<bool> IsLoading { get; } = new EventfulValue<bool>(false);
    public EventfulValue<bool> IsWordFilterEnabled { get; } = new EventfulValue<bool>(true);
    public EventfulValue<bool> SupportsGridListMode { get; } = new EventfulValue<bool>();
    public EventfulValue<bool> SupportsUIResize { get; } = new EventfulValue<bool>();
    public EventfulValue<ToggleFilter> CurrentToggle { get; } = new EventfulValue<ToggleFilter>();
    public EventfulValue<WordFilter> WordFilter { get; } = new EventfulValue<WordFilter>(new WordFilter(string.Empty));
    public EventfulValue<string> ContentMessage { get; } = new EventfulValue<string>("No Content to Show.");
    public EventfulValue<bool> HasContent { get; } = new EventfulValue<bool>(true);

    public event TryGetSelectionRangeDelegate TryGetSelectionRangeEvent;
    public bool TryGetSelectionRange(SelectableMenuItemData forItem, ICollection<ISelectable> range)
    {
        // With no handler this returns false; with several handlers, the last one's result is
        // returned.
        return TryGetSelectionRangeEvent?.Invoke(forItem, range) ?? false;
    }

    public event ScrollToItemDelegate OnScrollToItem;
    public void ScrollToItem(SelectableMenuItemData menuItem)
    {
        // Does nothing when no view is listening.
        OnScrollToItem?.Invoke(menuItem);
    }
}
