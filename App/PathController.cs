/*
 * Keeps one scene path object per path GUID, in step with the path data controller. Nothing is
 * built until project GIS data is created. CreateLoadedObjects then builds objects for every path
 * not flagged removed, and only afterwards subscribes to data events. Edits, removals and
 * transforms then arrive through those events. Visibility combines the PathsVisible toggle, the
 * timeline's controls-visibility flag and the current task set.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;
using VALVIDEX;


public class PathController : IPathController
{
	public readonly IAssetReferencesPC AssetReferences;
	public readonly IPathDataController PathDataController;
	public readonly IProjectTimeline ProjectTimeline;
	public readonly IGisLayerController GisLayerController;
	public readonly ICurrentTasks CurrentTasks;


	private bool _pathsVisible = true;
	public bool PathsVisible
	{
		get => _pathsVisible;
		set
		{
			_pathsVisible = value;
			RefreshPathsVisible();
		}
	}


	/// <summary>
	/// Starting with empty delegates means these events can be raised with no subscribers.
	/// </summary>
	public event Action<IPathObject> OnCreated = delegate { };
	public event Action<IPathObject> OnRemoved = delegate { };


	public Dictionary<string, IPathObject> GuidToPath { get; } = new Dictionary<string, IPathObject>();



	public PathController(IAssetReferencesPC assetReferences, IPathDataController pathDataController, IProjectTimeline projectTimeline, IGisLayerController gisLayerController, ICurrentTasks currentTasks)
	{
		AssetReferences = assetReferences;
		PathDataController = pathDataController;
		ProjectTimeline = projectTimeline;
		GisLayerController = gisLayerController;
		CurrentTasks = currentTasks;

		ProjectTimeline.ControlsVisibility.OnValueChanged += RefreshPathsVisible;
		CurrentTasks.OnCollectionModified += RefreshPathsVisible;
		// Path objects are only created once GIS data exists, so the data-controller handlers are
		// attached in CreateLoadedObjects rather than here.
		GisLayerController.OnProjectGisDataCreated += CreateLoadedObjects;
	}

	public void Dispose()
	{
		// Removing a handler that was never added is a no-op for C# events, so Dispose works even
		// if GIS data was never created.
		PathDataController.OnCreate -= OnPathCreated;
		PathDataController.OnEditShape -= OnPathEdited;
		PathDataController.OnEditProperties -= OnPathEdited;
		PathDataController.OnRemove -= OnPathRemoved;
		PathDataController.OnTransform -= OnPathTransformed;
		ProjectTimeline.ControlsVisibility.OnValueChanged -= RefreshPathsVisible;
		CurrentTasks.OnCollectionModified -= RefreshPathsVisible;
		GisLayerController.OnProjectGisDataCreated -= CreateLoadedObjects;
	}


	private void RefreshPathsVisible()
	{
		var paths = GuidToPath.Values;
		// The first pass applies the toggle alone when controls visibility is off, and hides
		// everything when it is on.
		var enabled = _pathsVisible && !ProjectTimeline.ControlsVisibility.Value;

		foreach (var path in paths)
			path.SetEnabledSafe(enabled);

		// Past this point both flags are true, and paths are filtered by task. Example: current
		// tasks {3, 5} enable paths with TaskIds {5} or with none, and disable a path with {7}.
		if (!_pathsVisible || !ProjectTimeline.ControlsVisibility.Value)
			return;

		var taskIds = CurrentTasks.ConvertAllToSet(x => x.UniqueId);

		foreach (var path in paths)
		{
			var pathTaskIds = path.Data.TaskIds;
			path.SetEnabledSafe(pathTaskIds.IsNullOrEmpty() || pathTaskIds.Overlaps(taskIds));
		}
	}



	public void CreateLoadedObjects(object gisData)
	{
		foreach (var path in PathDataController.AllPaths.Values)
		{
			if (!path.Removed)
				OnPathCreated(path);
		}
		RefreshPathsVisible();
		// Handlers are attached after the initial pass, so existing paths are built once from
		// AllPaths. A second call would hit GuidToPath.Add for GUIDs already present, which
		// throws.
		PathDataController.OnCreate += OnPathCreated;
		PathDataController.OnEditShape += OnPathEdited;
		PathDataController.OnEditProperties += OnPathEdited;
		PathDataController.OnRemove += OnPathRemoved;
		PathDataController.OnTransform += OnPathTransformed;
	}


	private void OnPathCreated(PathData path)
	{
		var pathObject = PathObject.Create(path, AssetReferences.PathRendererPrefab);
		// Dictionary.Add throws if an object already exists for this GUID.
		GuidToPath.Add(path.GUID, pathObject);
		OnCreated(pathObject);
	}

	private void OnPathEdited(PathData path)
	{
		if (GuidToPath.TryGetValue(path.GUID, out var pathObj))
		{
			// An existing object is reported as removed, given the new data, and reported as
			// created again, so listeners rebuild from the edited data. An unknown GUID gets a new
			// object instead.
			OnRemoved(pathObj);
			pathObj.Data = path;
			OnCreated(pathObj);
		}
		else
		{
			OnPathCreated(path);
		}
	}

	private void OnPathRemoved(PathData data)
	{
		if (GuidToPath.TryGetValue(data.GUID, out var pathObj))
		{
			// The entry leaves the map before listeners hear of the removal and before the object
			// is destroyed.
			GuidToPath.Remove(data.GUID);
			OnRemoved(pathObj);
			pathObj.Destroy();
		}
	}

	private void OnPathTransformed(PathData pathData, bool ignore)
	{
		// Only the data is told about the move, and events flagged to be ignored are skipped; the
		// path object keeps its entry.
		if (!ignore)
			pathData.Transformed();
	}
}
