/// <summary>
/// Selected point and face indices as observable integer sets. Set takes either a raycast hit or a
/// target type and index, each with a selection type; Clear resets the selection.
/// </summary>
public interface IShapeToolSelection
{
	EventfulHashSet<int> Points { get; }
	EventfulHashSet<int> Faces { get; }

	bool IsTopOrBottomFace(int index);
	void Set(ShapeToolRaycastHit hit, SelectionType selectionType);
	void Set(ShapeToolRaycastHit.TargetType targetType, int index, SelectionType selectionType);
	void Clear();
}
