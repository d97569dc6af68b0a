/*
 * Turns the ground anchors among the inspector targets into transformables for the shared
 * transform base class, using the objects registered against them in the selectable transformables
 * instead of the anchors themselves.
 */
using System.Collections.Generic;
using VALVIDEX.Placement;

public class GroundAnchorTransformDataProvider : TransformablesDataProvider, IInspectorDataProvider
{
    public readonly ISelectableTransformables SelectableTransformables;
    public override Feature Feature => Features.ArGroundAnchor;

    public GroundAnchorTransformDataProvider(ISelectableTransformables selectableTransformables, ITransformableController transformableController) : base(transformableController)
    {
        SelectableTransformables = selectableTransformables;
    }

    /// <summary>
    /// Only anchors that have a registered transformable pair are included; when none do, false is
    /// returned.
    /// </summary>
    protected override bool TryGetTransformables(InspectorData data, out IEnumerable<ITransformableObject> transformables)
    {
        // If the targets cannot be converted, false is returned before any pair lookup.
        if (!data.Targets.TryConvertAny(out List<IArGroundAnchor> anchors))
        {
            transformables = null;
            return false;
        }
        List<ITransformableObject> list = new();
        foreach (var anchor in anchors)
        {
            // Anchors missing from the pairs map are skipped without error, so a mixed set keeps
            // only the paired ones.
            if (SelectableTransformables.Pairs.TryGetValue(anchor, out var result))
            {
                list.Add(result);
            }
        }
        if (list.IsNullOrEmpty())
        {
            transformables = null;
            return false;
        }
        transformables = list;
        return true;
    }
}
