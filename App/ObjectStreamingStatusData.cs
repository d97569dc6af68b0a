/*
 * Supplies the "Latest Status" panel's fields: the reflected fields first, then each StatusData
 * entry.
 */
using System.Collections.Generic;
using Deets;
#pragma warning disable CS0649

public class ObjectStreamingStatusData : IInspectorItemData
{
    [HideField]
    public EventfulField[] StatusData;
        
    public string PanelName => "Latest Status";
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.StreamingObjectStatusData;
        
    public IEnumerator<EventfulField> GetFields()
    {
        foreach (var field in EventfulField.GetFields(this))
        {
            yield return field;
        }
            
        // A null or empty StatusData yields only the reflected fields.
        if (StatusData.IsNullOrEmpty())
        {
            yield break;
        }
            
        for (int i = 0; i < StatusData.Length; i++)
        {
            yield return StatusData[i];
        }
    }
}
