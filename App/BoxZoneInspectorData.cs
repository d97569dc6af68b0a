/*
 * Describes the Box Work Zone panel. Length and width are read-only text, while height is kept as
 * a hidden mixed float and edited through a separate input field.
 */
using Deets;
using Lorsania.Builder;

public class BoxZoneInspectorData : ShapeInspectorData
{
    public override string PanelName => "Box Work Zone";

    [DisplayName("Length")]
    [ReadOnly]
    public readonly EventfulValue<string> Length = new EventfulValue<string>();

    [DisplayName("Width")]
    [ReadOnly]
    public readonly EventfulValue<string> Width = new EventfulValue<string>();

    [HideField]
    public readonly EventfulValue<MixedValue<float>> Height = new EventfulValue<MixedValue<float>>();

    [DisplayName("Height")]
    public readonly EventfulValue<InputFieldData> HeightInput = CreateEventfulInputFieldData("Height", null);

    public BoxZoneInspectorData() : base(new ShapeFieldData<BoxTool, BoxZoneData>())
    {
        // Ties the hidden Height value to HeightInput, so the visible field is how the user edits
        // height.
        BindDistanceInput(Height, HeightInput);
    }
}
