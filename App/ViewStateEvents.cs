/*
 * Defines the payloads of view-state events. They share the type "viewstate" and the Views
 * feature, and each concrete class takes its path from Paths. A create event carries the full
 * camera and reference snapshot, a rename only a name and a delete nothing. Visibility and
 * selection events carry a project object id with a set of entity ids. Screenshot bytes are left
 * out of JSON, so only the texture format number is serialized.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;
using Newtonsoft.Json;

public abstract class ViewStateEventData : IEventData
{
	public const string Type = "viewstate";

	/// <summary>
	/// Each subclass supplies its constant path, and it is never serialized.
	/// </summary>
	[JsonIgnore] public abstract string EventPath { get; }
	
	[JsonIgnore] public virtual Feature Feature => Features.Views;

	[JsonIgnore]
	public virtual string EventType => Type;

	public static class Paths
	{
		public const string New = "new";
		public const string Rename = "rename";
		public const string Remove = "remove";
		public const string Visibility = "visibility";
		public const string Selection = "selection";
		public const string Screenshot = "screenshot";
	}
}

public abstract class ViewStateBaseData : ViewStateEventData
{
	public string Name;
}

public class ViewStateCreateData : ViewStateBaseData, IEventData
{
	public TaskReference TaskReference;
	public ProgrammeTimeReference ProgrammeTimeReference;
	public VbTransform CameraTransform;
	public float OrthographicSize;
	public bool IsOrthographic;
	public bool IsOrbitMode;
	/// <summary>
	/// Stays VbPosition.NaN when built through the parameterless constructor.
	/// </summary>
	public VbPosition OrbitTarget = VbPosition.NaN;
	/// <summary>
	/// Creation time as text; ViewState parses it and falls back to DateTime.MinValue on failure.
	/// </summary>
	public string DateTime;
	public VbTransform SectionToolTransform;

	public ViewStateCreateData() { }
	
	public ViewStateCreateData(
		string name,
		TaskReference taskRef,
		ProgrammeTimeReference timeReference,
		VbTransform cameraTransform,
		float orthographicSize,
		bool isOrthographic,
		bool isOrbitMode,
		VbPosition orbitTarget,
		string dateTime,
		VbTransform sectionToolTransform
	) {
		Name = name;
		TaskReference = taskRef;
		ProgrammeTimeReference = timeReference;
		CameraTransform = cameraTransform;
		OrthographicSize = orthographicSize;
		IsOrthographic = isOrthographic;
		IsOrbitMode = isOrbitMode;
		OrbitTarget = orbitTarget;
		DateTime = dateTime;
		SectionToolTransform = sectionToolTransform;
	}

	public override string EventPath => Paths.New;
}

public abstract class ViewStateEntityIdData : ViewStateEventData
{
	public string ProjectObjectId;
	public HashSet<int> EntityIds;

	public ViewStateEntityIdData() { }
	
	public ViewStateEntityIdData(string projectObjectId, HashSet<int> entityIds)
	{
		ProjectObjectId = projectObjectId;
		EntityIds = entityIds;
	}
	
	/// <summary>
	/// The key joins project, event type, object id, event path and ProjectObjectId in that order,
	/// so one view's events for separate project objects differ in their last part.
	/// </summary>
	public string BuildKey(string projectId, string objectId) => IEventExtensions.Join(projectId, EventType, objectId, EventPath, ProjectObjectId);
}

public class ViewStateVisibilityData : ViewStateEntityIdData, IEventData
{
	public ViewStateVisibilityData() { }
	public ViewStateVisibilityData(string projectObjectId, HashSet<int> entityIds) : base(projectObjectId, entityIds) { }

	public override string EventPath => Paths.Visibility;
	/// <summary>
	/// The explicit implementation sends IEventData key building to the base method, which adds
	/// ProjectObjectId.
	/// </summary>
	string IEventData.BuildKey(string projectId, string objectId) => BuildKey(projectId, objectId);
}

public class ViewStateSelectionData : ViewStateEntityIdData, IEventData
{
	public ViewStateSelectionData() { }
	public ViewStateSelectionData(string projectObjectId, HashSet<int> entityIds) : base(projectObjectId, entityIds) { }

	public override string EventPath => Paths.Selection;
	string IEventData.BuildKey(string projectId, string objectId) => BuildKey(projectId, objectId);
}

public class ViewStateDeleteData : ViewStateEventData, IEventData
{
	public ViewStateDeleteData() { }

	public override string EventPath => Paths.Remove;
}

public class ViewStateRenameData : ViewStateBaseData, IEventData
{
	public ViewStateRenameData() { }
	public ViewStateRenameData(string name) { Name = name; }

	public override string EventPath => Paths.Rename;
}

public class ViewStateScreenshotData : ViewStateEventData, IEventData
{
	/// <summary>
	/// The private setter means the bytes can only be set through the constructor, and they are not
	/// serialized.
	/// </summary>
	[JsonIgnore] public byte[] Data { get; private set; }
	public int ScreenshotTextureFormat;

	public ViewStateScreenshotData() { }
	public ViewStateScreenshotData(byte[] data, int screenshotTextureFormat) { Data = data; ScreenshotTextureFormat = screenshotTextureFormat; }

	public override string EventPath => Paths.Screenshot;
}
