/*
 * Holds the automation settings panel's state: a name field, a shape field, action buttons, and
 * per-parameter fields whose current string values are kept in ParameterValues, keyed by parameter
 * name.
 */
using System.Collections.Generic;
using Deets;
using UnityEngine;

public class AutomationSettingsData : IInspectorItemData
{
    public string PanelName => "Automation Settings";
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.AutomationSettings;
    public IEnumerator<EventfulField> GetFields()
    {
        // Reflected fields come first, then the dynamic parameter fields in the order they were
        // added.
        foreach (var field in EventfulField.GetFields(this)) yield return field;
        foreach (var parameter in Parameters) yield return parameter;
    }

    [DisplayName("")]
    public readonly NamedActionList NamedActions = new NamedActionList();

    public readonly EventfulValue<InputFieldData> Name = new EventfulValue<InputFieldData>(
        new InputFieldData(null, "Enter Name...", TMPro.TMP_InputField.ContentType.Standard));
    public readonly EventfulValue<IShapeFieldData> Shape = new EventfulValue<IShapeFieldData>();
    public readonly List<EventfulField> Parameters = new List<EventfulField>();
    public readonly Dictionary<string, string> ParameterValues = new Dictionary<string, string>();
}
