/*
 * Payloads for placed project objects under the type "object": creation, transform, removal and
 * terrain-cutting changes. ProjectObjectCreateData carries everything needed to build a
 * ProjectObjectData and is the base for file-backed objects, prefab instances and prefab
 * definitions. Transform payloads can say whether the sender's own echo should be handled.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public abstract class ProjectObjectEventData : IEventData
{
	public static class Paths
	{
		public const string New = "new";
		public const string NewPrefabInstance = "prefab-instance";
		public const string Transform = "transform";
		public const string Remove = "remove";
		public const string GeoLocation = "geolocation";
		public const string TerrainCutting = "terraincutting";
		public const string PrefabRelink = "relink";
	}

	public const string Type = "object";

	[JsonIgnore]
	public abstract string EventPath { get; }

	[JsonIgnore]
	public virtual Feature Feature { get { return Features.BIM; } }

	[JsonIgnore]
	public virtual string EventType { get { return Type; } }
}

public class ProjectObjectCreateData : ProjectObjectEventData
{
	public string GUID;
	public VbTransform Transform;
	public PivotMode PivotMode;
	/// <summary>
	/// Defaults to unit scale, so a payload built without a scale is not collapsed to zero.
	/// </summary>
	public VbVector3 Scale = VbVector3.One;

	public string ModelFileName;
	public string ModelUrn;
	public string BucketKey;
	public string ObjectName;
	public bool HasAssetData;

	public bool IsTerrainCutting;

	public string DataSourceName;
	public string ResourceTaskAssignmentGuid;
	public List<int> EntityIds;

	public override string EventPath { get { return ProjectObjectEventData.Paths.New; } }

	public ProjectObjectCreateData() { }

	/// <summary>
	/// Builds a copy of an existing object at a new transform, scale and pivot. GUID stays null, so
	/// the source's id is not reused.
	/// </summary>
	public ProjectObjectCreateData(VbTransform transform, VbVector3 scale, PivotMode pivotMode, ProjectObjectData copyProjectObjectData)
	{
		GUID = null;
		Transform = transform;
		Scale = scale;
		PivotMode = pivotMode;
		ResourceTaskAssignmentGuid = copyProjectObjectData.ResourceTaskAssignmentGuid;
		// The model file name is flattened to its full text for serialization.
		ModelFileName = copyProjectObjectData.ModelFileName.Full;
		DataSourceName = copyProjectObjectData.DataSourceName;
		ModelUrn = copyProjectObjectData.ModelUrn;
		BucketKey = copyProjectObjectData.ModelBucketKey;
		ObjectName = copyProjectObjectData.ModelObjectName;
		HasAssetData = copyProjectObjectData.HasAssetData;
		IsTerrainCutting = copyProjectObjectData.IsTerrainCutting;
		// Shares the source's list, not a copy.
		EntityIds = copyProjectObjectData.EntityIds;
	}

	/// <summary>
	/// The creator and local flag come from the caller, usually the event envelope, not from the
	/// payload.
	/// </summary>
	public ProjectObjectData CreateProjectObjectData(string createUserId, bool isLocal)
	{
		return new ProjectObjectData(ModelFileName)
		{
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
/// Shared by transform payloads; one transform plus a flag for handling local echoes.
/// </summary>
public abstract class BaseTransformData : ProjectObjectEventData
{
	public bool DontIgnoreLocal;
	public VbTransform Transform;

	public BaseTransformData() { }
	public BaseTransformData(VbTransform transform)
	{
		Transform = transform;
	}

	/// <summary>
	/// Local events are ignored unless the sender asked otherwise. IsLocal true with
	/// DontIgnoreLocal false gives true, meaning ignore; with DontIgnoreLocal true the event is
	/// handled.
	/// </summary>
	public bool ShouldIgnore(IEvent iEvent)
	{
		return (iEvent.IsLocal && !DontIgnoreLocal);
	}
}

public class ProjectObjectTransformData : BaseTransformData
{
	public override string EventPath { get { return ProjectObjectEventData.Paths.Transform; } }

	public ProjectObjectTransformData() { }
	public ProjectObjectTransformData(VbTransform transform) : base(transform) { }
}

public class ProjectObjectRemoveData : ProjectObjectEventData
{
	/// <summary>
	/// The path is "remove" either way; this flag gives the new state.
	/// </summary>
	public bool Removed;

	public override string EventPath { get { return ProjectObjectEventData.Paths.Remove; } }

	public ProjectObjectRemoveData() { }
	public ProjectObjectRemoveData(bool removed)
	{
		Removed = removed;
	}
}

public class ProjectObjectTerrainCuttingData : ProjectObjectEventData
{
	public bool IsTerrainCutting;

	public override string EventPath { get { return ProjectObjectEventData.Paths.TerrainCutting; } }

	public ProjectObjectTerrainCuttingData() { }
	public ProjectObjectTerrainCuttingData(bool isTerrainCutting)
	{
		IsTerrainCutting = isTerrainCutting;
	}
}
