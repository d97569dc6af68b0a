/// <summary>
/// Observable shape tool state: whether it is active, the shape in use, and its mode.
/// </summary>
public interface IShapeToolState
{
	EventfulValue<bool> IsToolActive { get; }
	EventfulValue<IShapeData> Shape { get; }
	EventfulValue<ShapeTool.ToolMode> Mode { get; }
}
