/*
 * Panel data for visibility sets: an element-count text, an action list and a quality dropdown.
 */
using Deets;
using UnityEngine.Events;

public class VisibilitySetSettingsData : IInspectorItemData
{
    public string VisibleElementCount;
    [DisplayName("")]
    public readonly NamedActionList Actions = new NamedActionList();
    public readonly EventfulValue<DropdownFieldData> Quality = new EventfulValue<DropdownFieldData>();

    public string PanelName => "Visibility Set";
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.VisibilitySets;
}
