/*
 * Streamed objects join the shared delete flow under the LiveAsBuilt feature and priority,
 * labelled Deactivate. The selection is narrowed to active objects, and each remaining object is
 * switched off through the models service.
 */
using System.Collections.Generic;

/// <summary>
/// "Deleting" a streamed object only deactivates it.
/// </summary>
public class StreamedObjectDeleteController : DeleteHandler<StreamObject>, IStreamedObjectDeleteController
{
    private readonly ISensGridModels _models;

    public override DeletePriority Priority => DeletePriority.LiveAsBuilt;
    public override Feature Feature => Features.LiveAsBuilt;
    protected override string DeleteVerb => "Deactivate";

    public StreamedObjectDeleteController(IDeleteManager deleteManager, IStreamedObjectSelection streamedObjectSelection, ISensGridModels models) : base(deleteManager, streamedObjectSelection)
    {
        _models = models;
    }

    /// <summary>
    /// Objects that are already inactive are dropped, so they are never deactivated twice.
    /// </summary>
    public override IEnumerable<StreamObject> FilterDeletableItems(IEnumerable<StreamObject> streamObjects)
    {
        foreach (var streamObject in streamObjects)
        {
            // Because the method uses yield return, this check runs while the caller iterates, not
            // when the method is called.
            if (streamObject.Active.Value)
            {
                yield return streamObject;
            }
        }
    }

    protected override void OnDelete(IEnumerable<StreamObject> streamObjects)
    {
        foreach (var streamObject in streamObjects)
        {
            // One call is made per object; an empty sequence makes none.
            _models.SetActive(streamObject, false);
        }
    }
}
