/// <summary>
/// Event data setting a work zone's transform, under feature Shapes, type "workzone" and path
/// "transform".
/// </summary>
public class WorkZoneTransformData : BaseTransformData
{
    public override Feature Feature => Features.Shapes;
    public override string EventType => "workzone";
    public override string EventPath => "transform";

    public WorkZoneTransformData() { }

    public WorkZoneTransformData(VbTransform transform) : base(transform)
    {
    }
}
