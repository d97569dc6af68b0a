/*
 * Holds the four gizmo mode settings as eventful values backed by LocalPrefs. Each value is stored
 * under the prefix plus its property name, such as TransformGizmo.Pivot, and the defaults are
 * Move, Pivot, All and Local. Renaming a property therefore changes its key.
 */
using RuntimeGizmos;
using UnityEngine;

public class TransformGizmoMode : ITransformGizmoMode
{
    private const string PrefKeyPrefix = "TransformGizmo.";

    public EventfulValue<TransformType> Type { get; } =
        LocalPrefs.Enum<TransformType>.Get(PrefKeyPrefix + nameof(Type), TransformType.Move);
    public EventfulValue<TransformPivot> Pivot { get; } =
        LocalPrefs.Enum<TransformPivot>.Get(PrefKeyPrefix + nameof(Pivot), TransformPivot.Pivot);
    public EventfulValue<CenterType> Center { get; } =
        LocalPrefs.Enum<CenterType>.Get(PrefKeyPrefix + nameof(Center), CenterType.All);
    public EventfulValue<TransformSpace> Space { get; } =
        LocalPrefs.Enum<TransformSpace>.Get(PrefKeyPrefix + nameof(Space), TransformSpace.Local);
}
