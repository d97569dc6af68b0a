/// <summary>
/// Callback taking a selectable menu item's data and returning nothing.
/// </summary>
public delegate void ScrollToItemDelegate(SelectableMenuItemData item);
