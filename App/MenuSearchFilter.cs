/*
 * Chains a word search after earlier filters: items pass when their name or their search tags
 * match.
 */
using UnityEngine;

public class MenuSearchFilter : WordFilterField
{
    public bool Allows(SelectableMenuItemData menuItem, bool allows)
    {
        if (!allows)
        {
            return false;
        }

        WordFilter filter = Filter.Value;
        return filter.Allows(menuItem.Name, true) || filter.AllowsSearchTags(menuItem);
    }
}
