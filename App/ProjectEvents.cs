/*
 * Project-level payloads under the type "project". ProjectEventData overrides the interface's
 * BuildKey and BuildEvent to use the project's own id in both id segments. Keys read
 * "id/project/id/path", and the envelope's ProjectId is objectId. ProjectAccessDateData appends
 * the user id as a fifth segment. ProjectUsersData keeps two lists that correspond index by index.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public abstract class ProjectEventData : IEventData
{
	public static class Paths
	{
		public const string New = "new";
		public const string Version = "version";
		public const string Transform = "transform";
		public const string Update = "update";
		public const string Users = "users";
		public const string AccessDate = "accessDate";
		public const string SetProjectRemoved = "setprojectremoved";
	}

	public const string Type = "project";

	[JsonIgnore]
	public abstract string EventPath { get; }

	[JsonIgnore]
	public virtual Feature Feature { get { return Features.Projects; } }

	[JsonIgnore]
	public string EventType { get { return Type; } }

	/// <summary>
	/// Built from objectId alone. "p1" with the users path gives "p1/project/p1/users".
	/// </summary>
	public virtual string BuildKey(string projectId, string objectId)
	{
		return IEventExtensions.Join(objectId, EventType, objectId, EventPath);
	}

	/// <summary>
	/// The projectId argument is not passed to the envelope; objectId fills both its project and
	/// object id.
	/// </summary>
	public virtual IEvent BuildEvent(string projectId, string objectId)
	{
		return new BaseEvent(
			objectId,
			EventType,
			objectId,
			BuildKey(projectId, objectId),
			this);
	}
}

#region Clone Operations
/// <summary>
/// Full project description; ProjectUpdateData sends the same fields under the update path.
/// </summary>
public class ProjectCreateData : ProjectEventData
{
	public string parentProjectGuid;
	public string name;
	public string guid;
	public string createUserId;
	public string createTimestamp;
	public double latitude;
	public double longitude;
	public VbVector3d gridOffset;
	public bool useCustomGisData;
	public CustomGisData customGisData;
	public string defaultBaseMap;
	public string crsCode;
    public string currentDataFormatVersionName;
    public int currentDataFormatVersion;
    
    public override string EventPath { get { return ProjectEventData.Paths.New; } }
}

[Serializable]
public struct CustomGisData
{
	public string BaseMap;
	public string Elevation;

	[JsonIgnore]
	public readonly bool IsValid { get { return !string.IsNullOrEmpty(BaseMap) || !string.IsNullOrEmpty(Elevation); } }
}

#region Model Changes

/// <summary>
/// Carries only the project's data format version, number and name.
/// </summary>
public class ProjectVersionData : ProjectEventData
{
    public int currentDataFormatVersion;
    public string currentDataFormatVersionName;

    public override string EventPath { get { return ProjectEventData.Paths.Version; } }
}

#endregion

public class ProjectCameraTransformData : ProjectEventData
{
	public VbTransform Transform;

	public override string EventPath { get { return ProjectEventData.Paths.Transform; } }
}

public class ProjectUpdateData : ProjectCreateData
{
	public override string EventPath { get { return ProjectEventData.Paths.Update; } }
}

/// <summary>
/// Routed under the ProjectUsers feature, not Projects.
/// </summary>
public class ProjectUsersData : ProjectEventData
{
	public List<string> userEmails;
	public List<UserAccessPermissions> accessPermissions;

	public override Feature Feature { get { return Features.ProjectUsers; } }

	public override string EventPath { get { return ProjectEventData.Paths.Users; } }

	public ProjectUsersData() { }

	/// <summary>
	/// Builds the two lists in step, so userEmails[i] belongs with accessPermissions[i].
	/// </summary>
	public ProjectUsersData(IEnumerable<ProjectUser> users)
	{
		userEmails = new List<string>();
		accessPermissions = new List<UserAccessPermissions>();
		foreach (var user in users)
		{
			userEmails.Add(user.Email);
			accessPermissions.Add(user.Permissions);
		}
	}

	/// <summary>
	/// Returns true if a user with the specified email has been found and permission has been changed.
	/// </summary>
	public bool SetPermissions(string email, UserAccessPermissions permissions)
	{
		// Exact, case-sensitive match; only the first matching entry is changed.
		var index = userEmails.IndexOf(email);
		if (index < 0)
			return false;

		accessPermissions[index] = permissions;
		return true;
	}

	/// <summary>
	/// Returns true if a user with the specified email has been found and removed.
	/// </summary>
	public bool RemoveUser(string email)
	{
		var index = userEmails.IndexOf(email);
		if (index < 0)
			return false;

		// Removing at the same index in both lists keeps them aligned.
		userEmails.RemoveAt(index);
		accessPermissions.RemoveAt(index);
		return true;
	}
}

public class ProjectAccessDateData : ProjectEventData
{
	public string userId;
	/// <summary>
	/// The timestamp stays local and is never serialized.
	/// </summary>
	[JsonIgnore]
	public string timestamp;

	public override Feature Feature { get { return global::Feature.Full; } }
	public override string EventPath { get { return ProjectEventData.Paths.AccessDate; } }

	/// <summary>
	/// A per-user key, "p1/project/p1/accessDate/u7", so each user's access date has its own key.
	/// EventCallbacks.BuildBaseKey still reduces it to "project/accessDate".
	/// </summary>
	public override string BuildKey(string projectId, string objectId)
	{
		return IEventExtensions.Join(objectId, EventType, objectId, EventPath, userId);
	}
}

public class ProjectRemovedData : ProjectEventData
{
	public string GUID;
	public bool IsRemoved;

	public override string EventPath { get { return ProjectEventData.Paths.SetProjectRemoved; } }
}
#endregion Clone Operations
