using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Stores dashboard items in a pref as their attribute names joined with "|", in list order.
/// </summary>
public class DashboardActiveItemsPref
{
    public static void Save(IEnumerable<DashboardItem> items, LocalPrefs.String pref)
    {
        pref.Value = string.Join("|", items.Select(item => item.Attribute));
    }
}
