/*
 * Supplies the transform inspector with the selected shapes, whose data objects are themselves the
 * transformables. Shapes whose transform is null or destroyed are removed before the emptiness
 * check, so a selection made up only of destroyed shapes returns false.
 */
using System.Collections.Generic;
using VALVIDEX.Placement;

public class ShapeTransformDataProvider : TransformablesDataProvider, IInspectorDataProvider
{
    public override Feature Feature => Features.Shapes;

    public ShapeTransformDataProvider(ITransformableController transformableController) : base(transformableController)
    {
    }

    protected override bool TryGetTransformables(InspectorData data, out IEnumerable<ITransformableObject> transformables)
    {
        if (!data.Targets.TryConvertAny(out List<IShapeData> shapes))
        {
            transformables = null;
            return false;
        }

        shapes.RemoveWhere(bim => bim.transform.IsNullOrDestroyed());

        if (shapes.IsNullOrEmpty())
        {
            transformables = null;
            return false;
        }

        transformables = shapes;
        return true;
    }
}
