/*
 * Keeps the Archive and Restore context actions in step with the project file selection. Each
 * selection change queues a refresh rather than running it at once, and the refresh scans the
 * selection: Archive is added while any current file is selected and Restore while any archived
 * one is, so a mixed selection offers both. Archive hands the whole selection to the delete
 * controller, and Restore sends one event per archived file.
 */
using System;

/// <summary>
/// Offers "Restore" for selected project files that are archived, and "Archive" for current ones.
/// </summary>
public class ProjectFileContextActions : IDisposable
{
    public readonly IProjectFileSelection Selection;
    public readonly ISelectionContextActions ContextActions;
    public readonly ILocalImportedModelDeleteController DeleteController;
    public readonly IEventSourcingApi EventSourcingApi;

    NamedAction _archiveAction;
    NamedAction _restoreAction;

    public ProjectFileContextActions(IProjectFileSelection selection, ISelectionContextActions contextActions,
        ILocalImportedModelDeleteController deleteController, IEventSourcingApi eventSourcingApi)
    {
        Selection = selection;
        ContextActions = contextActions;
        DeleteController = deleteController;
        EventSourcingApi = eventSourcingApi;

        // Removed again in Dispose; until then the selection holds a reference to this object and
        // keeps triggering refreshes.
        Selection.OnCollectionModified += OnSelectionModified;
    }

    public void Dispose()
    {
        Selection.OnCollectionModified -= OnSelectionModified;
    }

    void OnSelectionModified() => DelayCall.AddUnique(RefreshContextActions);

    void RefreshContextActions()
    {
        bool containsArchived = false;
        bool containsCurrent = false;

        // When the selection is not fully known, both flags stay false, so both actions are
        // removed.
        if (Selection.ContainsEntireSelection)
        {
            foreach (var item in Selection)
            {
                containsArchived |= item.IsArchived;
                containsCurrent |= !item.IsArchived;
            }
        }

        // Rebuilt each refresh because enforcement may replace them depending on feature access.
        _archiveAction = new NamedAction("Archive", Archive);
        FeatureEnforcer.Enforce(Features.ProjectFile, ref _archiveAction);
        ContextActions.AddOrRemove(containsCurrent, _archiveAction);

        _restoreAction = new NamedAction("Restore", Restore);
        FeatureEnforcer.Enforce(Features.ProjectFile, ref _restoreAction);
        ContextActions.AddOrRemove(containsArchived, _restoreAction);
    }

    void Archive()
    {
        DeleteController.RequestDelete(Selection);
    }

    void Restore()
    {
        // Current files in a mixed selection are skipped; each archived file gets its own event
        // keyed by its Guid, with the archive flag set to false.
        foreach (var item in Selection)
        {
            if (item.IsArchived)
                EventSourcingApi.SendEvent(item.Data.Guid, new ProjectFileArchiveData(item.Data.Guid, false));
        }
    }
}
