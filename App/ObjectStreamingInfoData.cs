/*
 * Backs the inspector "Info" panel for streamed objects with a list of named actions and an Info
 * array. GetFields yields the reflected fields first and then each Info entry.
 */
using System.Collections.Generic;
using Deets;
#pragma warning disable CS0649

public class ObjectStreamingInfoData : IInspectorItemData
{
    [DisplayName("")]
    public readonly NamedActionList Actions = new NamedActionList();
        
    [HideField]
    public EventfulField[] Info;
        
    public string PanelName => "Info";

    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.StreamingObjectInfo;
        
    public IEnumerator<EventfulField> GetFields()
    {
        foreach (var field in EventfulField.GetFields(this))
        {
            yield return field;
        }
            
        // The settings provider sets Info to null for multi-object selections, so only the
        // reflected fields appear then.
        if (Info.IsNullOrEmpty())
        {
            yield break;
        }
            
        for (int i = 0; i < Info.Length; i++)
        {
            yield return Info[i];
        }
    }
}
