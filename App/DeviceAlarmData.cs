/*
 * Supplies the "Latest Alarm" inspector panel's fields: first those EventfulField.GetFields finds
 * on this instance, then each entry of AlarmData in order.
 */
using System.Collections.Generic;
using Deets;
#pragma warning disable CS0649

public class DeviceAlarmData : IInspectorItemData, Deets.IItemData
{
    [HideField]
    public EventfulField[] AlarmData;
    
    public string PanelName => "Latest Alarm";

    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.LaBAlarm;
        
    public IEnumerator<EventfulField> GetFields()
    {
        foreach (var field in EventfulField.GetFields(this))
        {
            yield return field;
        }
            
        // A null or empty AlarmData ends the sequence after the reflected fields.
        if (AlarmData.IsNullOrEmpty())
        {
            yield break;
        }
            
        for (int i = 0; i < AlarmData.Length; i++)
        {
            yield return AlarmData[i];
        }
    }
}
