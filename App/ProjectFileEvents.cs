/*
 * Payloads for files uploaded to a project, under the type "project-file": an upload record and an
 * archive toggle, both keyed by the upload's Guid. ProjectFileSourceData holds a file's bucket and
 * object name, and a static dictionary maps guids to those locations.
 */
using System;
using System.Collections.Generic;

public abstract class ProjectFileEventData : IEventData
{
	public static class Paths
	{
		public const string New = "new";
		public const string Archive = "archive";
	}

	public const string Type = "project-file";

	public abstract string EventPath { get; }

	public virtual Feature Feature { get { return Features.ProjectFile; } }

	public virtual string EventType { get { return Type; } }
}

public class ProjectFileUploadData : ProjectFileEventData
{
	public string Guid { get; set; }
	public string FileName { get; set; }
	public string BucketKey { get; set; }
	public string ObjectKey { get; set; } // with an 8-character prefix of the Guid in the name
	public string UploadedBy { get; set; }
	public DateTime UploadDate { get; set; }
	public long FileSize { get; set; }
	public string FileHash { get; set; }

	public override string EventPath { get { return ProjectFileEventData.Paths.New; } }

	public ProjectFileUploadData() { }

    /// <summary>
    /// Creates a fresh random Guid for the upload. ObjectKey is prefixed with the Guid's first
    /// eight characters and a dash, for example "1b4e28ba-plan.ifc". FileHash stores the given Guid
    /// in its default text form.
    /// </summary>
    public ProjectFileUploadData(string fileName, string bucketKey, string objectKey, string uploadedBy, DateTime uploadDate, long fileSize, Guid fileHash)
	{
		Guid = System.Guid.NewGuid().ToString();
		FileName = fileName;
		BucketKey = bucketKey;
		ObjectKey = Guid.Substring(0, 8) + '-' + objectKey;
		UploadedBy = uploadedBy;
		UploadDate = uploadDate;
		FileSize = fileSize;
		FileHash = fileHash.ToString();
	}
}

public class ProjectFileArchiveData : ProjectFileEventData
{
	public string Guid { get; set; }
	public bool IsArchived { get; set; }

	public override string EventPath { get { return ProjectFileEventData.Paths.Archive; } }

	public ProjectFileArchiveData() { }

	/// <summary>
	/// Archiving and unarchiving use the same path; IsArchived gives the new state.
	/// </summary>
	public ProjectFileArchiveData(string guid, bool isArchived)
	{
		Guid = guid;
		IsArchived = isArchived;
	}
}

public class ProjectFileSourceData
{
	public readonly string BucketKey;
	public readonly string ObjectName;

	public ProjectFileSourceData(string bucketKey, string objectName)
	{
		BucketKey = bucketKey;
		ObjectName = objectName;
	}

	/// <summary>
	/// One static map for the whole process, from file guid to stored location.
	/// </summary>
	public static readonly Dictionary<string, ProjectFileSourceData> GuidToData = new Dictionary<string, ProjectFileSourceData>();
}
