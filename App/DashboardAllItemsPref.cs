/*
 * Restores and stores the user's ordering of dashboard items in a local preference that holds
 * attribute names separated by "|". The constructor reorders AllItems from the stored names. After
 * a delay it subscribes Save, so each later change to the list is written back.
 */
using System;
using UnityEngine;

public class DashboardAllItemsPref : IDisposable
{
    private static readonly LocalPrefs.String AllItemsOrderingNames = LocalPrefs.String.Get("Dashboard.Ordering");

    public readonly IDashboardData DashboardData;

    public DashboardAllItemsPref(IDashboardData dashboardData)
    {
        DashboardData = dashboardData;
        Load();

        // Load runs before this delayed subscription, so its own moves do not trigger a Save.
        DelayCall.AddUnique(() => DashboardData.AllItems.OnCollectionModified += Save);
    }

    public void Dispose()
    {
        DashboardData.AllItems.OnCollectionModified -= Save;
    }

    private void Load()
    {
        var orderedAllItems = 0;
        foreach (var itemRow in new StringSpliterator(AllItemsOrderingNames, "|"))
        {
            var itemIndex = DashboardData.AllItems.FindIndex(a => a.Attribute == itemRow);
            if (itemIndex < 0)
            {
                continue;
            }

            // For example, "Time|Date Short" moves Time to index 0 and Date Short to index 1. A
            // name with no matching item is skipped and does not advance the position.
            DashboardData.AllItems.MoveFromTo(itemIndex, orderedAllItems++);
        }
    }

    private void Save()
    {
        DashboardActiveItemsPref.Save(DashboardData.AllItems, AllItemsOrderingNames);
    }
}
