/// <summary>
/// The shape and measurement tool flags. All start off; the tool controller turns a tool on or off
/// as its flag changes.
/// </summary>
public class ShapeTools : IShapeTools
{
	public EventfulValue<bool> UsingBoxTool { get; } = new EventfulValue<bool>(false);
	public EventfulValue<bool> UsingCylinderTool { get; } = new EventfulValue<bool>(false);
	public EventfulValue<bool> UsingPolyTool { get; } = new EventfulValue<bool>(false);
	public EventfulValue<bool> UsingPathTool { get; } = new EventfulValue<bool>(false);
	public EventfulValue<bool> UsingDistanceTool { get; } = new EventfulValue<bool>(false);
	public EventfulValue<bool> UsingAreaTool { get; } = new EventfulValue<bool>(false);
}
