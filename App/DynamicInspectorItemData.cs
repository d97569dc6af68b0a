/*
 * Base inspector item data with a fixed panel name and priority from the constructor; its fields
 * are whatever is added to the public Fields list, enumerated in insertion order.
 */
using System.Collections.Generic;
using Deets;

public abstract class DynamicInspectorItemData : IInspectorItemData
{
    public string PanelName { get; }
    public InspectorPanelPriority PanelPriority { get; }

    [HideField]
    public readonly List<EventfulField> Fields = new List<EventfulField>();

    public DynamicInspectorItemData(string panelName, InspectorPanelPriority panelPriority)
    {
        PanelName = panelName;
        PanelPriority = panelPriority;
    }

    public virtual IEnumerator<EventfulField> GetFields()
    {
        return Fields.GetEnumerator();
    }
}
