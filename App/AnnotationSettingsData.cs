/*
 * Holds the editable state of the "Annotation Settings" inspector panel: an action list, title and
 * description text inputs, a colour and a screen-space flag that can hold mixed values across
 * targets, and a font-size slider bounded by the annotation font-size limits. Each value is
 * wrapped in an EventfulValue so a provider can bind to it and react to edits.
 */
using Deets;

public class AnnotationSettingsData : IInspectorItemData
{
    [DisplayName("")] public readonly NamedActionList Actions = new NamedActionList();
    public readonly EventfulValue<InputFieldData> Title = new EventfulValue<InputFieldData>(new InputFieldData(null, "Enter Title...", TMPro.TMP_InputField.ContentType.Standard, null, false, true, false));
    /// <summary>
    /// Built with the same arguments as Title except the last flag and the placeholder text.
    /// </summary>
    public readonly EventfulValue<InputFieldData> Description = new EventfulValue<InputFieldData>(new InputFieldData(null, "Enter Description...", TMPro.TMP_InputField.ContentType.Standard, null, false, true, true));
    public readonly EventfulValue<MixedValue<UnityEngine.Color32>> Colour = new EventfulValue<MixedValue<UnityEngine.Color32>>();
    /// <summary>
    /// Starts at 12 and is clamped between AnnotationPC.FontSizeMin and FontSizeMax.
    /// </summary>
    public readonly EventfulValue<SliderData> FontSize = new EventfulValue<SliderData>(new SliderData(AnnotationPC.FontSizeMin, AnnotationPC.FontSizeMax, 12, SliderWrapMode.Clamped, true));
    public readonly EventfulValue<MixedValue<bool>> ScreenSpace = new EventfulValue<MixedValue<bool>>();

    public string PanelName => "Annotation Settings";
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.AnnotationSettings;
}
