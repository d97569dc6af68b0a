/*
 * Holds the View State panel's fields, including a name input, a thumbnail and a variable set of
 * toggles; GetFields lists the reflected fields and then appends Toggles.
 */
using System.Collections.Generic;
using Deets;
using TMPro;

public class ViewStateInspectorData : IInspectorItemData
{
    public string PanelName => "View State";

    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.ViewState;

    [DisplayName("")]
    public readonly NamedActionList Actions = new NamedActionList();

    public readonly EventfulValue<InputFieldData> Name = new EventfulValue<InputFieldData>(new InputFieldData(null, "Enter Name..."));

    [DisplayName("Thumbnail")]
    public EventfulValue<ImageFieldViewData> Thumbnail = new EventfulValue<ImageFieldViewData>();

    /// <summary>
    /// This action is created with a null handler, and the field is not readonly, so it can be
    /// replaced later.
    /// </summary>
    [DisplayName("")]
    public NamedAction SelectToggled = new NamedAction("Select Toggled", null);

    /// <summary>
    /// GetFields reads Toggles only when enumeration reaches it, so an array assigned before
    /// iteration finishes is the one listed.
    /// </summary>
    public EventfulField[] Toggles;

    /// <summary>
    /// Reflected fields come first, then the dynamic Toggles in array order; a null or empty
    /// Toggles array adds nothing.
    /// </summary>
    public IEnumerator<EventfulField> GetFields()
    {
        foreach (var field in EventfulField.GetFields(this))
        {
            yield return field;
        }

        if (Toggles.IsNullOrEmpty())
        {
            yield break;
        }

        var length = Toggles.Length;
        for (int i = 0; i < length; i++)
        {
            yield return Toggles[i];
        }
    }
}
