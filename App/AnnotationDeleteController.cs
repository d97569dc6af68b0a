/*
 * Deletes the selected annotations by having each one raise its own removal. The confirmation uses
 * "Remove" as its verb instead of the base handler's.
 */
using System.Collections.Generic;

public class AnnotationDeleteController : DeleteHandler<AnnotationPC>, IAnnotationDeleteController
{
    public override DeletePriority Priority => DeletePriority.Annotations;
    public override Feature Feature => Features.Annotations;
    protected override string DeleteVerb => "Remove";

    public AnnotationDeleteController(
        IDeleteManager deleteManager,
        IAnnotationSelection annotationSelection
    ) : base(deleteManager, annotationSelection)
    {
    }

    protected override void OnDelete(IEnumerable<AnnotationPC> annotations)
    {
        foreach (var annotation in annotations)
        {
            // The annotation handles its removal itself, and this handler keeps no bookkeeping of
            // its own.
            annotation.InvokeOnRemove();
        }
    }
}
