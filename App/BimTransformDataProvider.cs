/*
 * Offers the project objects among the inspector targets to the shared transform base class, so
 * BIM objects get transform controls under the BIM feature.
 */
using System.Collections.Generic;
using VALVIDEX.Placement;

public class BimTransformDataProvider : TransformablesDataProvider, IInspectorDataProvider
{
    public override Feature Feature => Features.BIM;

    public BimTransformDataProvider(ITransformableController transformableController) : base(transformableController) { }

    protected override bool TryGetTransformables(InspectorData data, out IEnumerable<ITransformableObject> transformables)
    {
        // The converted list is passed on as is, without filtering.
        if (!data.Targets.TryConvertAny(out List<IProjectObject> projectObjects))
        {
            transformables = null;
            return false;
        }
        // Returns true even if the list is empty; only a failed conversion returns false.
        transformables = projectObjects;
        return true;
    }
}
