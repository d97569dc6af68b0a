/*
 * Creates project objects backed by an uploaded project file. ProjectFileObjectCreateData reuses
 * all of ProjectObjectCreateData and its "new" path but switches the type to "project-file-object"
 * and the feature to ProjectFile. Its base key is therefore "project-file-object/new", not
 * "object/new". It adds the guid of the upload the object came from.
 */
using System;

public abstract class ProjectFileObjectEventData : IEventData
{
	public static class Paths
	{
		public const string New = "new";
	}

	public const string Type = "project-file-object";

	public abstract string EventPath { get; }

	public virtual Feature Feature { get { return Features.ProjectFile; } }

	public virtual string EventType { get { return Type; } }
}

/// <summary>
/// Relists IEventData; the overrides replace the type and feature from ProjectObjectEventData.
/// </summary>
public class ProjectFileObjectCreateData : ProjectObjectCreateData, IEventData
{
	public string ProjectFileUploadDataGuid { get; set; }

	public override Feature Feature { get { return Features.ProjectFile; } }

	public override string EventType { get { return ProjectFileObjectEventData.Type; } }

	public ProjectFileObjectCreateData() { }

	/// <summary>
	/// The base copies the shared model fields from the source object; the upload guid is copied
	/// here.
	/// </summary>
	public ProjectFileObjectCreateData(VbTransform transform, VbVector3 scale, PivotMode pivotMode, ProjectFileObjectData copyProjectObjectData) : base(transform, scale, pivotMode, copyProjectObjectData)
	{
		ProjectFileUploadDataGuid = copyProjectObjectData.ProjectFileUploadDataGuid;
	}
}
