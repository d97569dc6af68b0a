/*
 * Holds the read-only area text for the Measurement panel of surface-area measurement shapes,
 * backed by area-tool shape field data.
 */
using Deets;
using Lorsania.Builder;

public class AreaMeasurementInspectorData : ShapeInspectorData
{
    public override string PanelName => "Measurement";

    [DisplayName("Area")]
    [ReadOnly]
    public readonly EventfulValue<string> Area = new EventfulValue<string>();

    public AreaMeasurementInspectorData() : base(new ShapeFieldData<AreaMeasurementTool, SurfaceAreaMeasurementData>())
    {
    }
}
