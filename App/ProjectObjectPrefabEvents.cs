/*
 * Payloads for prefab definitions and their instances. Instances are objects created under
 * "object/prefab-instance" that record the definition they came from. Definitions reuse all of the
 * object create fields but route under "prefab-def/new", with the Resources feature and a version.
 * Deletion routes under "prefab-def/remove", and relinking an object to a new parent under
 * "object/relink".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public abstract class PrefabDefinitionEventData : IEventData
{
	public static class Paths
	{
		public const string New = "new";
		public const string Remove = "remove";
	}

	public const string Type = "prefab-def";

	[JsonIgnore]
	public abstract string EventPath { get; }

    [JsonIgnore]
    public virtual Feature Feature { get { return Features.Resources; } }

    [JsonIgnore]
    public virtual string EventType { get { return PrefabDefinitionEventData.Type; } }
}

/// <summary>
/// Keeps the "object" type from ProjectObjectCreateData and changes only the path.
/// </summary>
public class PrefabInstanceCreateData : ProjectObjectCreateData
{
    public string DefinitionGUID;

    public override string EventPath { get { return ProjectObjectEventData.Paths.NewPrefabInstance; } }

	public PrefabInstanceCreateData() { }

	/// <summary>
	/// Copies a placed instance's fields. GUID is left null, and EntityIds shares the instance's
	/// list.
	/// </summary>
	public PrefabInstanceCreateData(ProjectObjectDataPrefab instance)
	{
        DefinitionGUID = instance.DefinitionGUID;
        GUID = null;
        Transform = instance.Transform;
        Scale = instance.Scale;
        PivotMode = instance.PivotMode;
        ModelFileName = instance.ModelFileName.Full;
        ModelUrn = instance.ModelUrn;
        BucketKey = instance.ModelBucketKey;
        ObjectName = instance.ModelObjectName;
        HasAssetData = instance.HasAssetData;
        IsTerrainCutting = instance.IsTerrainCutting;
        DataSourceName = instance.DataSourceName;
        ResourceTaskAssignmentGuid = instance.ResourceTaskAssignmentGuid;
        EntityIds = instance.EntityIds;
    }

	/// <summary>
	/// Matches CreateProjectObjectData and adds the definition link; the creator and local flag
	/// come from the caller.
	/// </summary>
	public ProjectObjectDataPrefab CreateProjectObjectDataPrefab(string createUserId, bool isLocal)
	{
		return new ProjectObjectDataPrefab(ModelFileName)
		{
            DefinitionGUID = DefinitionGUID,
            GUID = GUID,
            Transform = Transform,
            Scale = Scale,
            PivotMode = PivotMode,
            ModelUrn = ModelUrn,
            ModelBucketKey = BucketKey,
            ModelObjectName = ObjectName,
            HasAssetData = HasAssetData,
            IsTerrainCutting = IsTerrainCutting,
            DataSourceName = DataSourceName,
            ResourceTaskAssignmentGuid = ResourceTaskAssignmentGuid,
            EntityIds = EntityIds,
            CreateUserId = createUserId,
            IsLocal = isLocal,
        };
    }
}

/// <summary>
/// Derives from the object create data but overrides Feature, EventType and EventPath, so it routes
/// as "prefab-def/new", not "object/new".
/// </summary>
public class PrefabDefinitionCreateData : ProjectObjectCreateData
{
    public int Version;
    public string DisplayName;
    public string ParentId;
    public VbVector3 PivotOffset;

    public VbVector3 LocalPivotPosition;
    /// <summary>
    /// Defaults to no rotation, so a payload built without a rotation is not left with an all-zero
    /// quaternion.
    /// </summary>
    public VbQuaternion LocalPivotRotation = VbQuaternion.Identity;

    public override Feature Feature { get { return Features.Resources; } }
    public override string EventType { get { return PrefabDefinitionEventData.Type; } }

    public override string EventPath { get { return PrefabDefinitionEventData.Paths.New; } }

	public PrefabDefinitionCreateData() { }

	/// <summary>
	/// Stamps the version as ProjectChangesMaintainer.V4. EntityIds is copied into a new list, and
	/// null becomes an empty list.
	/// </summary>
	public PrefabDefinitionCreateData(string guid, VbTransform transform, VbVector3 scale, PivotMode pivotMode, VbVector3 localPivotPosition, VbQuaternion localPivotRotation, string modelFileName, string modelUrn, string bucketKey, string objectName, bool hasAssetData, bool isTerrainCutting, string dataSourceName, string resourceTaskAssignmentGuid, string displayName, string parentId, List<int> entityIds)
	{
        Version = ProjectChangesMaintainer.V4;

        GUID = guid;

		Transform = transform;
		Scale = scale;
        PivotMode = pivotMode;
        LocalPivotPosition = localPivotPosition;
        LocalPivotRotation = localPivotRotation;

		ModelFileName = modelFileName;
		ModelUrn = modelUrn;
		BucketKey = bucketKey;
		ObjectName = objectName;
		HasAssetData = hasAssetData;

		IsTerrainCutting = isTerrainCutting;

		DataSourceName = dataSourceName;
		ResourceTaskAssignmentGuid = resourceTaskAssignmentGuid;
        DisplayName = displayName;
        ParentId = parentId;
        EntityIds = entityIds != null ? new List<int>(entityIds) : new List<int>();
    }

    /// <summary>
    /// Sets only the id, pivot and version. Model fields stay null, Scale stays one and Transform
    /// stays at its default.
    /// </summary>
    public PrefabDefinitionCreateData(string guid, PivotMode pivotMode, VbVector3 localPivotPosition, VbQuaternion localPivotRotation, int version)
    {
        GUID = guid;
        PivotMode = pivotMode;
        LocalPivotPosition = localPivotPosition;
        LocalPivotRotation = localPivotRotation;

        Version = version;
    }
}

public class PrefabDefinitionDeleteData : PrefabDefinitionEventData
{
    public bool Deleted;

    public override Feature Feature { get { return Features.Resources; } }
    public override string EventPath { get { return PrefabDefinitionEventData.Paths.Remove; } }

    public PrefabDefinitionDeleteData() { }
    public PrefabDefinitionDeleteData(bool deleted)
    {
        Deleted = deleted;
    }
}

/// <summary>
/// Sent under the object type with the new parent's id.
/// </summary>
public class ProjectObjectPrefabRelinkData : ProjectObjectEventData
{
    public string ParentId;

    public override string EventPath { get { return ProjectObjectEventData.Paths.PrefabRelink; } }

    public ProjectObjectPrefabRelinkData() { }
}
