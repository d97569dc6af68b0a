/*
 * Holds a saved view: camera pose, projection, orbit or pan mode, an optional section tool pose,
 * programme task and time references, and per-object visibility data, plus a screenshot kept out
 * of JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ViewState : ISelectable
{
	public const string BucketKey = "vb_camerasnap";
	
	[JsonIgnore] public ViewStateScreenshotData ScreenshotData;
	public string Name;

	public readonly string Guid;
	public readonly DateTime CreationDate;
	public readonly TaskReference TaskReference;
	public readonly ProgrammeTimeReference ProgrammeTimeReference;
	public readonly VbTransform CameraTransform;
	public readonly float OrthographicSize;
	public readonly bool IsOrthographic;
	public readonly bool IsOrbitMode;
	public readonly VbPosition OrbitTarget;
	public readonly VbTransform SectionToolTransform;   
	
	/// <summary>
	/// Starts empty and gains one entry for each visibility event applied after creation.
	/// </summary>
	public readonly List<ViewStateVisibilityData> BimVisibility = new();

	public ViewState(string guid, string name, string creationDate, TaskReference taskReference, ProgrammeTimeReference programmeTimeReference,
		VbTransform cameraTransform, float orthographicSize, bool isOrthographic, bool isOrbitMode, VbPosition orbitTarget, VbTransform sectionToolTransform)
	{
		Guid = guid;
		Name = name;
		TaskReference = taskReference;
		ProgrammeTimeReference = programmeTimeReference;
		CameraTransform = cameraTransform;
		OrthographicSize = orthographicSize;
		IsOrthographic = isOrthographic;
		IsOrbitMode = isOrbitMode;
		OrbitTarget = orbitTarget;
		SectionToolTransform = sectionToolTransform;
		
		// A creation date that is null or can't be parsed falls back to DateTime.MinValue rather
		// than throwing.
		if (!DateTime.TryParse(creationDate, out CreationDate)) CreationDate = DateTime.MinValue;
	}

	/// <summary>
	/// For example, guid "abc" gives "abc.camerasnap".
	/// </summary>
	public static string FileName(string guid) => $"{guid}.camerasnap";
	
	public string SelectableName => Name;
	public string SelectableType => "View State";
	
	public CameraControlMode CameraControlMode => IsOrbitMode ? CameraControlMode.Orbit : CameraControlMode.Pan;
	/// <summary>
	/// The section tool counts as present whenever its transform differs from the type's default
	/// value.
	/// </summary>
	public bool HasSectionTool => SectionToolTransform != default;
}
