/*
 * Hands the selected annotations to the shared transform inspector logic in
 * TransformablesDataProvider.
 */
using System.Collections.Generic;
using VALVIDEX.Placement;

public class AnnotationTransformDataProvider : TransformablesDataProvider, IInspectorDataProvider
{
    public override Feature Feature => Features.Annotations;

    public AnnotationTransformDataProvider(ITransformableController transformableController) : base(transformableController) { }

    protected override bool TryGetTransformables(InspectorData data, out IEnumerable<ITransformableObject> transformables)
    {
        if (!data.Targets.TryConvertAny(out List<AnnotationPC> annotations))
        {
            transformables = null;
            return false;
        }
        // Annotations whose transforms are null or destroyed are dropped; if none remain, no
        // transformables are reported.
        annotations.RemoveWhere(annotation => annotation.transform.IsNullOrDestroyed());
        if (annotations.IsNullOrEmpty())
        {
            transformables = null;
            return false;
        }
        transformables = annotations;
        return true;
    }
}
