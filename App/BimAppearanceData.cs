/*
 * Appearance panel data: an opacity slider from 0 to 100 that starts at 100 and is clamped, and a
 * Cut Terrain toggle that starts off.
 */
using Deets;

public class BimAppearanceData : IInspectorItemData
{
    public string PanelName { get; } = "Appearance";
    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.Appearance;

    [DisplayName("Opacity")]
    public SliderData Opacity = new SliderData(
        0,
        100,
        100,
        SliderWrapMode.Clamped,
        true
    );

    [DisplayName("Cut Terrain")]
    public EventfulValue<MixedValue<bool>> CutTerrain = new EventfulValue<MixedValue<bool>>(false);
}
