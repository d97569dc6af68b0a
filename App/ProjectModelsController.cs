using System;

/// <summary>
/// Keeps the project models in step with the project-file events: an upload adds a model and
/// records where its file is stored, an archive event marks it archived or current again.
/// </summary>
public class ProjectModelsController : IDisposable
{
    public readonly IEventSourcingApi EventSourcingApi;
    public readonly IProjectModels ProjectModels;

    public ProjectModelsController(IEventSourcingApi eventSourcingApi, IProjectModels projectModels)
    {
        EventSourcingApi = eventSourcingApi;
        ProjectModels = projectModels;

        EventSourcingApi.Callbacks.Add<ProjectFileUploadData>(OnUpload);
        EventSourcingApi.Callbacks.Add<ProjectFileArchiveData>(OnArchive);

        EventSourcingApi.PlayCurrentForObjectType(ProjectFileEventData.Type);
    }

    public void Dispose()
    {
        EventSourcingApi.Callbacks.Remove<ProjectFileUploadData>();
        EventSourcingApi.Callbacks.Remove<ProjectFileArchiveData>();
    }

    void OnUpload(IEvent<ProjectFileUploadData> iEvent)
    {
        var data = iEvent.Data;
        ProjectFileSourceData.GuidToData[data.Guid] = new ProjectFileSourceData(data.BucketKey, data.ObjectKey);

        // A repeated upload event for the same file adds nothing.
        if (ProjectModels.TryGetModel(data.Guid, out _))
            return;

        ProjectModels.Add(new ImportableModelLorsania(data));
    }

    void OnArchive(IEvent<ProjectFileArchiveData> iEvent)
    {
        var data = iEvent.Data;
        if (!ProjectModels.TryGetModel(data.Guid, out var model) || model.IsArchived == data.IsArchived)
            return;

        model.IsArchived = data.IsArchived;
        ProjectModels.InvokeCollectionModified();
    }
}
