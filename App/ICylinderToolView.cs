/// <summary>
/// The view of the cylinder work zone tool.
/// </summary>
public interface ICylinderToolView : IBasePolygonToolView
{
}
