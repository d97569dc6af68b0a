/*
 * Defines the "XR View Settings" panel data: an action list, a view-name input, and an extra array
 * of fields supplied at runtime. GetFields lists the reflected fields first and then the
 * DisplayableInfo entries. A null or empty array adds nothing.
 */
using System.Collections.Generic;
using Deets;

public class ArViewSettingsData : IInspectorItemData
{
    [DisplayName("")]
    public readonly NamedActionList Actions = new NamedActionList();
    public readonly EventfulValue<InputFieldData> ViewName = new EventfulValue<InputFieldData>(new InputFieldData(null, "Enter Name...", TMPro.TMP_InputField.ContentType.Standard, null, true, false, false));

    /// <summary>
    /// Marked HideField. Its entries are yielded separately, after the reflected fields, in
    /// GetFields.
    /// </summary>
    [HideField] public EventfulField[] DisplayableInfo;

    public string PanelName => "XR View Settings";
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.ARView;

    public IEnumerator<EventfulField> GetFields()
    {
        foreach (var field in EventfulField.GetFields(this))
        {
            yield return field;
        }

        if (!DisplayableInfo.IsNullOrEmpty())
        {
            for (int i = 0; i < DisplayableInfo.Length; i++)
            {
                yield return DisplayableInfo[i];
            }
        }
    }
}
