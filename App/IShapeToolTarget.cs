/// <summary>
/// Observable raycast target and click operation for the shape tool, with Clear.
/// </summary>
public interface IShapeToolTarget
{
	EventfulValue<ShapeToolRaycastHit> Target { get; }
	EventfulValue<ShapeToolClickOperation> Operation { get; }

	void Clear();
}
