/// <summary>
/// Event data for a cylinder zone's shape under "cylindershape", with name, color, task ids and
/// positions null.
/// </summary>
public class WorkZoneEditCylinderData : WorkZoneCreateCylinderData
{
    public override string EventPath => "cylindershape";

    public WorkZoneEditCylinderData() { }

    public WorkZoneEditCylinderData(
        VbTransform transform,
        float height,
        float radius)
        : base(null, null, null, transform, height, radius)
    {
    }
}
