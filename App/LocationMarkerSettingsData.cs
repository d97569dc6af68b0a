/*
 * Panel data for image target settings: an action list and a name input labelled "Image Target
 * Name".
 */
using Deets;
using UnityEngine.Events;

public class LocationMarkerSettingsData : IInspectorItemData
{
    [DisplayName("")]
    public readonly NamedActionList Actions = new NamedActionList();

    [DisplayName("Image Target Name")]
    public readonly EventfulValue<InputFieldData> Name = new EventfulValue<InputFieldData>(new InputFieldData(null, "Enter Name...", TMPro.TMP_InputField.ContentType.Standard, null, true, true, false));

    public string PanelName => "Image Target Settings";
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.LocationMarkers;
}
