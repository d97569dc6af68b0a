/*
 * Holds the data kept for a placed project object: its transform and pivot, storage keys, model
 * mapping and flags. Subclasses cover uploaded project files and prefab instances, and extension
 * methods convert between a record and its ModelType. For deletion undo, RegisterDeletionUndo
 * registers the result event with the payload from the virtual CreateUndoDeletionEventData, so
 * each subclass supplies the create data that would rebuild it.
 * ProjectFileObjectData.CreateProjectObjectData goes the other way and builds a record from a
 * create event. The copy constructor copies a fixed set of fields, deep-copying the mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TELSANIA.Resources;

public static class ModelTypeExtensions
{
    /// <summary>
    /// The Automation check comes first because that type is also a ProjectObjectData. Every other
    /// non-null record counts as BIM, prefab and project-file records included. A null record
    /// throws.
    /// </summary>
    public static ModelType GetModelType(this ProjectObjectData data)
    {
        return data is Automation.AutomationObjectData ? ModelType.Automation :
               data != null ? ModelType.BIM :
                              throw Unhandled.GetUnhandledException(data);
    }

    /// <summary>
    /// BIM yields the plain base class, never a prefab or project-file record. Values other than
    /// BIM and Automation throw.
    /// </summary>
    public static ProjectObjectData CreateProjectObjectData(this ModelType modelType)
    {
        ProjectObjectData output = modelType switch
        {
               ModelType.BIM => new ProjectObjectData(),
               ModelType.Automation => new Automation.AutomationObjectData(),
               _ => throw Unhandled.GetUnhandledException(modelType),
        };
        
        return output;
    }

    /// <summary>
    /// The kind of object as shown to the user.
    /// </summary>
    public static string GetObjectTypeName(this ProjectObjectData data) => data switch
    {
        Automation.AutomationObjectData => "Automation",
        ProjectObjectDataPrefab => "Prefab",
        ProjectFileObjectData => "Project File",
        _ => "BIM",
    };
}

public class ProjectFileObjectData : ProjectObjectData
{
    public string ProjectFileUploadDataGuid { get; set; }

    public ProjectFileObjectData() { }
    public ProjectFileObjectData(string modelFileName) : base(modelFileName) { }

    /// <summary>
    /// The storage keys come from the source data registered under ProjectFileUploadDataGuid. If no
    /// entry is found, BucketKey and ObjectName are null. ModelUrn is always cleared in the
    /// payload.
    /// </summary>
    public override ProjectObjectCreateData CreateUndoDeletionEventData()
    {
        ProjectFileSourceData.GuidToData.TryGetValue(ProjectFileUploadDataGuid, out var projectFileSourceData);

        ProjectFileObjectCreateData eventData = new ProjectFileObjectCreateData(Transform, Scale, PivotMode, this)
        {
            GUID = GUID,
            ModelUrn = null,
            BucketKey = projectFileSourceData?.BucketKey,
            ObjectName = projectFileSourceData?.ObjectName,
        };

        return eventData;
    }
    
    /// <summary>
    /// The creating user and the local flag come from the event envelope, not its payload. Fields
    /// the payload does not carry, such as MappingObjectName or the properties keys, keep their
    /// defaults.
    /// </summary>
    public static ProjectFileObjectData CreateProjectObjectData(IEvent<ProjectFileObjectCreateData> iEvent)
    {
        ProjectFileObjectCreateData eventData = iEvent.Data;
        var output = new ProjectFileObjectData(eventData.ModelFileName)
        {
            Transform = eventData.Transform,
            Scale = eventData.Scale,
            PivotMode = eventData.PivotMode,
            GUID = eventData.GUID,
            ModelUrn = eventData.ModelUrn,
            ModelBucketKey = eventData.BucketKey,
            ModelObjectName = eventData.ObjectName,
            HasAssetData = eventData.HasAssetData,
            IsTerrainCutting = eventData.IsTerrainCutting,
            DataSourceName = eventData.DataSourceName,
            ResourceTaskAssignmentGuid = eventData.ResourceTaskAssignmentGuid,
            ProjectFileUploadDataGuid = eventData.ProjectFileUploadDataGuid,
            CreateUserId = iEvent.User,
            IsLocal = iEvent.IsLocal,
        };
        return output;
    }
}

public class GeoLocation
{
    public GeoLocatorData GeoLocatorData;

    private GeoLocation()
    {
    }

    public GeoLocation(GeoLocatorData geoLocatorData)
    {
        GeoLocatorData = geoLocatorData;
    }
}

[Serializable]
public class ProjectObjectData : ISelectable
{
    public string GUID;

    public VbTransform Transform;

    /// <summary>
    /// The pivot values are skipped by both binary and JSON serialization, so they are rebuilt at
    /// runtime. The copy constructor still copies them.
    /// </summary>
    [NonSerialized, JsonIgnore] public VbVector3 PivotOffset;

    [NonSerialized, JsonIgnore] public VbVector3 LocalPivotPosition;

    public PivotMode PivotMode;

    public bool HasDownloadInfo;

    public string ModelUrn;

    public string ModelBucketKey;

    public string ModelObjectName;

    public string MappingObjectName;

    public string PropertiesBucketKey;

    public string PropertiesObjectName;
    
    public string DataSourceName;

    public bool HasAssetData;

    public string ResourceTaskAssignmentGuid;

    public bool Removed;

    public bool IsTerrainCutting;

    public List<int> EntityIds;

    public GeoLocation GeoLocation;

    public VbVector3 Scale = VbVector3.One;

    public bool IgnoreProperties;

    public string LockUserId;

    /// <summary>
    /// A mapping is expected only when both keys are non-empty. It is looked up in the model's
    /// bucket, since no separate mapping bucket exists.
    /// </summary>
    public bool ShouldHaveMapping => !string.IsNullOrEmpty(ModelBucketKey) && !string.IsNullOrEmpty(MappingObjectName);

    /// <summary>
    /// IgnoreProperties suppresses loading even when both properties keys are set.
    /// </summary>
    public bool ShouldHaveProperties =>
        !IgnoreProperties && !string.IsNullOrEmpty(PropertiesBucketKey) && !string.IsNullOrEmpty(PropertiesObjectName);

    public bool IsResource => !string.IsNullOrEmpty(ResourceTaskAssignmentGuid);

    /// <summary>
    /// A record with a resource assignment or asset data counts as a non-project object.
    /// </summary>
    public bool IsNonProjectObject => IsResource || HasAssetData;

    public ModelMapping ModelMapping;
    
    // READONLY: this is just loaded from the file name
    public readonly ModelName ModelFileName = new ModelName();

    public string ModelFilePath;
    public string MappingFilePath;
    public string PropertiesFilePath;

    public string CreateUserId;
    
    public bool IsLocal;

    public ResourceData ResourceData;

    public ProjectObjectData() {}
    /// <summary>
    /// ModelFileName is readonly, so only its Full value is set, never the reference.
    /// </summary>
    public ProjectObjectData(string modelFileName)
    {
        ModelFileName.Full = modelFileName;
    }

    /// <summary>
    /// Only the fields assigned below are copied; the rest keep their defaults. A null source
    /// leaves a default record.
    /// </summary>
    public ProjectObjectData(ProjectObjectData copyFrom)
    {
        if (copyFrom == null) return;
        GUID = copyFrom.GUID;
        Transform = copyFrom.Transform;
        Scale = copyFrom.Scale;
        PivotMode = copyFrom.PivotMode;
        PivotOffset = copyFrom.PivotOffset;
        LocalPivotPosition = copyFrom.LocalPivotPosition;
        ModelFileName.Full = copyFrom.ModelFileName.Full;
        ModelUrn = copyFrom.ModelUrn;
        ModelBucketKey = copyFrom.ModelBucketKey;
        ModelObjectName = copyFrom.ModelObjectName;
        PropertiesFilePath = copyFrom.PropertiesFilePath;
        LockUserId = copyFrom.LockUserId;
        Removed = copyFrom.Removed;
        IsTerrainCutting = copyFrom.IsTerrainCutting;
        HasAssetData = copyFrom.HasAssetData;
        DataSourceName = copyFrom.DataSourceName;
        ResourceTaskAssignmentGuid = copyFrom.ResourceTaskAssignmentGuid;
        ModelFilePath = copyFrom.ModelFilePath;
        MappingFilePath = copyFrom.MappingFilePath;
        CreateUserId = copyFrom.CreateUserId;
        IsLocal = copyFrom.IsLocal;
        if (copyFrom.GeoLocation != null)
        {
            // The copy gets its own GeoLocation wrapper around the source's GeoLocatorData.
            GeoLocation = new GeoLocation(copyFrom.GeoLocation.GeoLocatorData);
        }

        // The mapping is deep-copied, so edits to the copy's index ranges do not reach the source.
        ModelMapping = copyFrom.ModelMapping != null ? new ModelMapping(copyFrom.ModelMapping) : null;
        ResourceData = copyFrom.ResourceData;
    }

    public virtual void RegisterDeletionUndo(IUndoRedoEventSourcedController undoController, IEvent resultEvent, IUndoRedoGroup undoRedoGroup)
    {
        // The payload comes from the virtual method, so a subclass decides what undoing the
        // deletion recreates.
        undoController.RegisterEvent(resultEvent, CreateUndoDeletionEventData(), undoRedoGroup);
    }

    public virtual ProjectObjectCreateData CreateUndoDeletionEventData()
    {
        // The base payload carries the transform, scale, pivot mode, the record itself and its
        // GUID.
        ProjectObjectCreateData eventData = new ProjectObjectCreateData(Transform, Scale, PivotMode, this)
        {
            GUID = GUID,
        };
        return eventData;
    }
    
    public ISelectable Selectable { get; set; }

    /// <summary>
    /// Selection shows the full model file name, and its type label comes from GetObjectTypeName.
    /// </summary>
    public virtual string SelectableName => ModelFileName.Full;
    public string SelectableType => this.GetObjectTypeName();
}

public class ProjectObjectDataPrefab : ProjectObjectData
{
    public string DefinitionGUID;

    public ProjectObjectDataPrefab() { }
    public ProjectObjectDataPrefab(string modelFileName) : base(modelFileName) { }

    public override ProjectObjectCreateData CreateUndoDeletionEventData()
    {
        // A prefab rebuilds from a PrefabInstanceCreateData built from the record, not from
        // separate transform arguments.
        var eventData = new PrefabInstanceCreateData(this)
        {
            GUID = GUID,
        };
        return eventData;
    }
}
