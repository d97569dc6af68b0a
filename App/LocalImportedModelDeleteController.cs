/*
 * Archives imported models instead of deleting them. Only unarchived ImportableModelLorsania
 * entries pass the filter. For each one, OnDelete sends an archive event through the event
 * sourcing API and then drops the model from the typed selection.
 */
using System.Collections.Generic;

public class LocalImportedModelDeleteController : DeleteHandler<Importable>, ILocalImportedModelDeleteController
{
    public readonly IEventSourcingApi EventSourcingApi;
    public override DeletePriority Priority => DeletePriority.Imports;
    public override Feature Feature => Features.Import;
    protected override string DeleteVerb => "Archive";

    public LocalImportedModelDeleteController(
        IDeleteManager deleteManager,
        IImportableSelection importableSelection,
        IEventSourcingApi eventSourcingApi
    ) : base(deleteManager, importableSelection)
    {
        EventSourcingApi = eventSourcingApi;
    }

    public override IEnumerable<Importable> FilterDeletableItems(IEnumerable<Importable> importables)
    {
        foreach (var obj in importables)
        {
            // Only entries that are ImportableModelLorsania and not yet archived can be deleted.
            // All other importables are filtered out.
            if (obj is ImportableModelLorsania importable && !importable.IsArchived)
            {
                yield return obj;
            }
        }
    }

    protected override void OnDelete(IEnumerable<Importable> importables)
    {
        foreach (var obj in importables)
        {
            if (obj is ImportableModelLorsania importable)
            {
                if (importable.IsArchived)
                {
                    return;
                }

                // The event is addressed by the model's Data.Guid and carries a
                // ProjectFileArchiveData with its archived flag set to true.
                EventSourcingApi.SendEvent(importable.Data.Guid,
                    new ProjectFileArchiveData(importable.Data.Guid, true));
                // Once its archive event has been sent, the model is taken out of the typed
                // selection.
                TypedSelection.Remove(importable);
            }
        }
    }
}
