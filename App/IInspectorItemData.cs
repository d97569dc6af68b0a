/*
 * Inspector items expose a panel name and priority; ComparePriority orders two items by ascending
 * priority.
 */
using System;
using Deets;

public interface IInspectorItemData : IItemData
{
    string PanelName { get; }
    InspectorPanelPriority PanelPriority { get; }

    public static int ComparePriority(IInspectorItemData a, IInspectorItemData b)
    {
        return a.PanelPriority.CompareTo(b.PanelPriority);
    }
}
