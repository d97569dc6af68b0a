/*
 * Base inspector data for every visualisation style, shown on the "Visualisation" panel at
 * visualisation priority, with an action list, a dither toggle, a tint-or-solid colour-effect
 * toggle and a style dropdown.
 */
using Deets;
using VALVIDEX;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class BimLinksVisualisationStyleData : IInspectorItemData
{
    public string PanelName => "Visualisation";
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.Visualisation;

    [DisplayName("")]
    public NamedActionList Actions = new();

    public readonly EventfulValue<BinaryToggleFieldData> Dither = new(new());

    [DisplayName("Colour Effect")]
    public readonly EventfulValue<BinaryToggleFieldData> ColourEffectToggle = new(new BinaryToggleFieldData("Tint", "Solid", 110f));

    public DropdownFieldData StyleType;
}
