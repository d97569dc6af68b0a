/*
 * Holds the inspector panel data for an alert: an action list, an image and a video, plus a
 * variable list of alert fields. GetFields first yields the fields EventfulField.GetFields finds
 * on this object, then appends each AlertData entry in order, and adds nothing extra when
 * AlertData is null or empty.
 */
using System.Collections.Generic;
using Deets;
using UnityEngine;
using UnityEngine.Events;

public class LorsaniaSensGridAlertInspectorData : IInspectorItemData
{
    public string PanelName => "Latest Alert";
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.LaBAlert;

    /// <summary>
    /// Its entries are appended one by one at the end of GetFields.
    /// </summary>
    [HideField]
    public EventfulField[] AlertData;

    [DisplayName("")]
    public readonly NamedActionList Actions = new();

    [DisplayName("Image")]
    public EventfulValue<ImageFieldViewData> Image = new();

    [DisplayName("Video")]
    public EventfulValue<VideoFieldViewData> Video = new();
    public IEnumerator<EventfulField> GetFields()
    {
        foreach (var field in EventfulField.GetFields(this))
        {
            yield return field;
        }

        if (!AlertData.IsNullOrEmpty())
        {
            for (var i = 0; i < AlertData.Length; i++)
            {
                yield return AlertData[i];
            }
        }
    }
}
