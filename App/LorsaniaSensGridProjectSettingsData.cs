/*
 * Holds the inspector panel data for a twin project. GetFields yields the fields
 * EventfulField.GetFields finds on this object, such as Actions, then appends each Info entry in
 * order, and adds nothing extra when Info is null or empty.
 */
using System.Collections.Generic;
using Deets;
using UnityEngine;
using UnityEngine.Events;


public class LorsaniaSensGridProjectSettingsData : IInspectorItemData
{
    public string PanelName => "LorsaNia Twin Project";
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.LaB;

    [DisplayName("")]
    public readonly NamedActionList Actions = new();

    [HideField]
    public EventfulField[] Info;

    public IEnumerator<EventfulField> GetFields()
    {
        foreach (var field in EventfulField.GetFields(this))
        {
            yield return field;
        }

        if (!Info.IsNullOrEmpty())
        {
            for (var i = 0; i < Info.Length; i++)
            {
                yield return Info[i];
            }
        }
    }
}
