/*
 * Observable gizmo settings: transform type, pivot, centre type and space.
 */
using RuntimeGizmos;

public interface ITransformGizmoMode
{
	EventfulValue<TransformType> Type { get; }
	EventfulValue<TransformPivot> Pivot { get; }
	EventfulValue<CenterType> Center { get; }
	EventfulValue<TransformSpace> Space { get; }
}
