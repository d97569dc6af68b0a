/*
 * Try-style delegate that receives a collection to add an item's range of selectables to,
 * returning bool.
 */
using System.Collections.Generic;

public delegate bool TryGetSelectionRangeDelegate(SelectableMenuItemData forItem, ICollection<ISelectable> range);
