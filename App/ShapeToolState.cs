/// <summary>
/// Observable shape tool state: whether it is active, the edited shape, and the mode.
/// </summary>
public class ShapeToolState : IShapeToolState
{
    public EventfulValue<bool> IsToolActive { get; } = new();
    public EventfulValue<IShapeData> Shape { get; } = new();
    public EventfulValue<ShapeTool.ToolMode> Mode { get; } = new();
}
