/// <summary>
/// An observable pointer hit and pending click operation; Clear resets both to having no target.
/// </summary>
public class ShapeToolTarget : IShapeToolTarget
{
    public EventfulValue<ShapeToolRaycastHit> Target { get; } = new();
    public EventfulValue<ShapeToolClickOperation> Operation { get; } = new();

    public void Clear()
    {
        Target.Value = ShapeToolRaycastHit.Default;
        Operation.Value = ShapeToolClickOperation.None;
    }
}
