/*
 * Holds the fields of a "Properties" inspector panel for one material: an action row, the name,
 * the colour, three rendering toggles and a read-only tag list. MaterialPropertiesDataProvider
 * fills these values and subscribes to their changes.
 */
using Deets;
using TMPro;
using UnityEngine;

public class MaterialPropertiesData : IInspectorItemData
{
    public string PanelName => "Properties";
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.MaterialProperties;

    /// <summary>
    /// The empty display name lets the action buttons appear without a label.
    /// </summary>
    [DisplayName("")]
    public readonly NamedActionList Actions = new NamedActionList();

    public readonly InputFieldData Name = new InputFieldData(null, null, TMP_InputField.ContentType.Standard, null, true);
    /// <summary>
    /// Wrapped in MixedValue; the provider ignores edits that arrive as mixed.
    /// </summary>
    public readonly EventfulValue<MixedValue<Color32>> Colour = new EventfulValue<MixedValue<Color32>>();
    public readonly EventfulValue<bool> DoubleSided = new EventfulValue<bool>();
    public readonly EventfulValue<bool> Triplanar = new EventfulValue<bool>();
    public readonly EventfulValue<bool> TriplanarWorldSpace = new EventfulValue<bool>();

    /// <summary>
    /// Display only; the provider adds one field per tag.
    /// </summary>
    [ReadOnly]
    public readonly HeaderFieldData Tags = new HeaderFieldData();
}
