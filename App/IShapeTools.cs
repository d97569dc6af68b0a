/// <summary>
/// One observable flag per shape tool saying whether it is in use: box, cylinder, poly, path,
/// distance and area.
/// </summary>
public interface IShapeTools
{
	EventfulValue<bool> UsingBoxTool { get; }
	EventfulValue<bool> UsingCylinderTool { get; }
	EventfulValue<bool> UsingPolyTool { get; }
	EventfulValue<bool> UsingPathTool { get; }
	EventfulValue<bool> UsingDistanceTool { get; }
	EventfulValue<bool> UsingAreaTool { get; }
}
