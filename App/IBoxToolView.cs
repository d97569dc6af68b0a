/// <summary>
/// The view of the box work zone tool.
/// </summary>
public interface IBoxToolView : IBasePolygonToolView
{
}
