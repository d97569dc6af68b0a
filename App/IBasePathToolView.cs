/// <summary>
/// The view of a tool that draws a path of points.
/// </summary>
public interface IBasePathToolView : IShapeToolView
{
}
