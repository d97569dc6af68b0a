/*
 * Turns the measurement records held by the data controller into scene objects and keeps those
 * objects in step with the records. Nothing is built until the GIS layer reports that project data
 * was created. At that point every record not marked removed is instantiated, and the data
 * controller's create, edit, remove and transform events are subscribed, so later events update or
 * destroy objects looked up by GUID in GuidToMeasurement. On each frame the labels of every object
 * are moved to the canvas positions of their anchor transforms. Visibility combines a user toggle,
 * the timeline's control-visibility flag and the current task set, while selection changes and
 * unit-preference changes restyle or relabel the objects.
 */
namespace VALVIDEX
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using LocalisationUnits;

	public class MeasurementController : IMeasurementController, IDisposable
	{
		public readonly IAssetReferencesPC AssetReferences;
		public readonly IMeasurementReferences MeasurementReferences;
		public readonly IMeasurementDataController MeasurementDataController;
		public readonly ICoroutineRunner CoroutineRunner;
		public readonly IProjectTimeline ProjectTimeline;
		public readonly IGisLayerController GisLayerController;
		public readonly IShapeSelection Selection;
		public readonly Zenject.IInstantiator Instantiator;
		public readonly ICurrentTasks CurrentTasks;
		/// <summary>
		/// Rect of the canvas above the measurement UI root; its sizeDelta scales viewport
		/// coordinates into label offsets.
		/// </summary>
		private readonly RectTransform CanvasTransform;

		/// <summary>
		/// Maps a measurement GUID to its scene object. Every event handler looks objects up here,
		/// and an event for a GUID missing from this map is ignored.
		/// </summary>
		public readonly System.Collections.Generic.Dictionary<string, IMeasurementObject> GuidToMeasurement
			= new System.Collections.Generic.Dictionary<string, IMeasurementObject>();

		public MeasurementController(
			IAssetReferencesPC               assetReferences,
			IMeasurementReferences           measurementReferences,
			IMeasurementDataController       measurementDataController,
			ICoroutineRunner                 coroutineRunner,
			IProjectTimeline                 projectTimeline,
			IGisLayerController              gisLayerController,
			IShapeSelection        selection,
			Zenject.IInstantiator            instantiator,
			ICurrentTasks currentTasks)
		{
			AssetReferences = assetReferences;
			MeasurementReferences = measurementReferences;
			MeasurementDataController = measurementDataController;
			CoroutineRunner = coroutineRunner;
			ProjectTimeline = projectTimeline;
			GisLayerController = gisLayerController;
			Selection = selection;
			Instantiator = instantiator;
			CurrentTasks = currentTasks;
			// Requires the measurement UI root to sit under a Canvas; otherwise
			// GetComponentInParent returns null and construction throws.
			CanvasTransform = (RectTransform)measurementReferences.transform.GetComponentInParent<Canvas>().transform;
			
			CoroutineRunner.AddUpdateAction(UpdateUIPositions);
			Selection.OnCollectionModified += RefreshSelectedMeasurements;
			ProjectTimeline.ControlsVisibility.OnValueChanged += RefreshMeasurementsVisible;
			CurrentTasks.OnCollectionModified += RefreshMeasurementsVisible;
			// The data controller's own events are not hooked here; CreateLoadedObjects subscribes
			// to them after the existing records have been built.
			GisLayerController.OnProjectGisDataCreated += CreateLoadedObjects;
			LocalisationPrefs.Units.OnValueChanged += RefreshAllUIItems;
		}
		
		public void Dispose()
		{
			// Also removes the data-controller handlers added in CreateLoadedObjects; if project
			// data never arrived, removing a delegate that was never added is a no-op for C#
			// events.
			CoroutineRunner.RemoveUpdateAction(UpdateUIPositions);
			Selection.OnCollectionModified -= RefreshSelectedMeasurements;
			ProjectTimeline.ControlsVisibility.OnValueChanged -= RefreshMeasurementsVisible;
			CurrentTasks.OnCollectionModified -= RefreshMeasurementsVisible;
			MeasurementDataController.OnCreateDistance -= OnCreateDistance;
			MeasurementDataController.OnEditDistance -= OnEditDistance;
			MeasurementDataController.OnCreateSurfaceArea -= OnCreateSurfaceArea;
			MeasurementDataController.OnEditSurfaceArea -= OnEditSurfaceArea;
			MeasurementDataController.OnEditProperties -= OnEditProperties;
			MeasurementDataController.OnRemove -= OnRemove;
			MeasurementDataController.OnTransform -= OnTransform;
			GisLayerController.OnProjectGisDataCreated -= CreateLoadedObjects;
			LocalisationPrefs.Units.OnValueChanged -= RefreshAllUIItems;
		}
		
		/// <summary>
		/// Expected to run once per controller, because a second call would pass GUIDs already in
		/// GuidToMeasurement to Dictionary.Add, which throws. Live events are subscribed only after
		/// the loop, so records loaded beforehand are built exactly once here.
		/// </summary>
		void CreateLoadedObjects(object gisData)
		{
			foreach (var measurement in MeasurementDataController.AllMeasurements.Values)
			{
				if (!measurement.Removed)
				{
					CreateMeasurement(measurement);
				}
			}
			
			// The create handlers do not apply visibility filtering, so the rules are applied here
			// to the whole freshly built batch.
			RefreshMeasurementsVisible();
			MeasurementDataController.OnCreateDistance += OnCreateDistance;
			MeasurementDataController.OnEditDistance += OnEditDistance;
			MeasurementDataController.OnCreateSurfaceArea += OnCreateSurfaceArea;
			MeasurementDataController.OnEditSurfaceArea += OnEditSurfaceArea;
			MeasurementDataController.OnEditProperties += OnEditProperties;
			MeasurementDataController.OnRemove += OnRemove;
			MeasurementDataController.OnTransform += OnTransform;
		}
		
		
		/// <summary>
		/// Runs every frame through the coroutine runner and does nothing while there is no enabled
		/// main camera. UIItems and CenterPoints are walked as parallel arrays: distance objects
		/// have four of each, and surface-area objects have one.
		/// </summary>
		void UpdateUIPositions()
		{
			var camera = Camera.main;
			if (camera == null || !camera.enabled)
			{
				return;
			}

			foreach (var kvp in GuidToMeasurement)
			{
				var measurementObject = kvp.Value;
				
				if (measurementObject.UIItems != null)
					for (int i = 0; i < measurementObject.UIItems.Length; i++)
					{
						CenterUIElement(camera, measurementObject.UIItems[i], measurementObject.CenterPoints[i]);
					}
			}
		}

		/// <summary>
		/// Converts the anchor's world position to viewport coordinates (0 to 1) and then to an
		/// offset from the canvas centre. For example, viewport x 0.75 on a canvas 1920 wide gives
		/// (0.75 − 0.5) × 1920 = 480.
		/// </summary>
		void CenterUIElement(Camera camera, IMeasurementUIItem item, Transform target)
		{
			Vector3 targetScreenPosition = camera.WorldToViewportPoint(target.position);
			var forwardDirection = (target.position - camera.transform.position);
			var dotProduct = Vector3.Dot(forwardDirection, camera.transform.forward);
			
			float zCoord = 0;
			// A negative dot product means the anchor lies behind the camera; those labels get z =
			// −100 instead of 0.
			if (dotProduct < 0)
			{
				zCoord = -100;
			}

			var sizeDelta = CanvasTransform.sizeDelta;
			item.transform.localPosition = new Vector3((targetScreenPosition.x - 0.5f) * sizeDelta.x,
				(targetScreenPosition.y - 0.5f) * sizeDelta.y, zCoord);
		}

		/// <summary>
		/// Works in two passes. The first enables everything only if the toggle is on and the
		/// timeline is not controlling visibility. When the toggle is on and the timeline is
		/// controlling visibility, the second pass shows only objects with no task IDs or with at
		/// least one ID among the current tasks. For example, TaskIds {3, 7} with current task 7 is
		/// shown, while {3} alone is hidden. When the toggle is off, every object stays hidden.
		/// </summary>
		void RefreshMeasurementsVisible()
		{
			var measurementObjects = GuidToMeasurement.Values;

			var visible = _measurementsVisible && !ProjectTimeline.ControlsVisibility.Value;
			foreach (var measurementObject in measurementObjects)
			{
				measurementObject.SetEnabledSafe(visible);
			}

			if (_measurementsVisible && ProjectTimeline.ControlsVisibility.Value)
			{
				var ids = CurrentTasks.ConvertAllToSet(x => x.UniqueId);
				foreach (var measurementObject in measurementObjects)
				{
					var measurementIds = measurementObject.Data.TaskIds;
					measurementObject.SetEnabledSafe(measurementIds.IsNullOrEmpty() || measurementIds.Overlaps(ids));
				}
			}
		}

		/// <summary>
		/// Dispatches on the record's runtime type; records of any other MeasurementData subtype
		/// produce no object.
		/// </summary>
		void CreateMeasurement(MeasurementData data)
		{
			switch (data)
			{
				case SurfaceAreaMeasurementData surfaceAreaData:
					OnCreateSurfaceArea(surfaceAreaData);
					break;
				case DistanceMeasurementData distanceData:
					OnCreateDistance(distanceData);
					break;
			}
		}
		
		/// <summary>
		/// Builds four copies of the measurement prefab under a new root. Index 0 is the main bar
		/// and gets the renderer and an added BoxCollider, and indices 1 to 3 become the X, Y and Z
		/// arrows. Each copy has a label placed under the UI root. OnEditDistance sets the geometry
		/// before the GUID is registered.
		/// </summary>
		void OnCreateDistance(DistanceMeasurementData data)
		{
			// Create Object
			var obj = new GameObject(data.Name);
			obj.transform.SetHPParent();
			
			Transform[] centerPoints = new Transform[4];
			Renderer[] renderers = new Renderer[1];
			Collider[] colliders = new Collider[1];
			Renderer[] arrows = new Renderer[3];
			IMeasurementUIItem[] items = new IMeasurementUIItem[4];
			for (int i = 0; i < 4; i++)
			{
				var centerPoint = UnityEngine.Object.Instantiate(AssetReferences.MeasurementPrefab, obj.transform);
				centerPoint.layer = LorsaniaLayers.Shapes;
				
				centerPoints[i] = centerPoint.transform;
				if (i == 0)
				{
					renderers[i] = centerPoint.GetComponent<Renderer>();
					colliders[i] = centerPoint.AddComponent<BoxCollider>();
				}
				else
				{
					arrows[i - 1] = centerPoint.GetComponent<Renderer>();
				}

				// Labels are parented to the UI root rather than to the scene object, which is why
				// UpdateUIPositions has to reposition them every frame.
				items[i] = Instantiator.Instantiate(AssetReferences.MeasurementItemPrefab, MeasurementReferences.transform );
			}

			var measurement = obj.AddComponent<MeasurementObject>();
			measurement.Initialise(data, renderers, colliders, arrows, items, centerPoints);
			
			measurement.SetSelected(false);
			OnEditDistance(data, measurement);
			// Dictionary.Add throws if this GUID already has an object, so a create event for a
			// GUID that is still mapped is not tolerated.
			GuidToMeasurement.Add(data.GUID, measurement);
		}
		
		/// <summary>
		/// Edit events for GUIDs with no object, such as those arriving after a removal, are
		/// dropped.
		/// </summary>
		void OnEditDistance(DistanceMeasurementData data)
		{
			if (GuidToMeasurement.TryGetValue(data.GUID, out var measurementObject))
				OnEditDistance(data, measurementObject);
		}
		
		/// <summary>
		/// After applying the record's transform to the root, lays out the bar and three axis
		/// arrows from EndPosition in local space, with each length on the prefab's local z scale.
		/// The bar sits at EndPosition/2 and points along it, with z scale equal to Length. The
		/// arrows trace a path from the origin along +x, then +z, then +y: EndPosition (4, 2, 6)
		/// gives an X arrow centred at (2, 0, 0) of length 4, a Z arrow at (4, 0, 3) of length 6
		/// and a Y arrow at (4, 1, 6) of length 2.
		/// </summary>
		void OnEditDistance(DistanceMeasurementData data, IMeasurementObject measurementObject)
		{
			measurementObject.Data = data;
			measurementObject.gameObject.name = data.Name;
			data.VbTransform.Apply(measurementObject.transform);
			
			measurementObject.Renderer.material.color = data.Color.ToColor();
			var endPosition = data.EndPosition;
			for (int i = 0; i < 4; i++)
			{
				var renderer = i == 0 ? measurementObject.Renderer : measurementObject.ExtraRenderers[i - 1];
				var componentTransform = renderer.transform;
				switch (i)
				{
					case 0:
						componentTransform.SetLocalPositionAndRotation(endPosition / 2f, Quaternion.LookRotation(-endPosition, Vector3.up));
						componentTransform.localScale = new Vector3(0.15f, 0.15f, data.Length);
						renderer.material.color = data.Color.ToColor();
						continue;
					case 1:
						componentTransform.SetLocalPositionAndRotation(Vector3.right * endPosition.x / 2f, Quaternion.Euler(0f, 90f, 0f));
						componentTransform.localScale = new Vector3(0.075f, 0.075f, endPosition.x);
						renderer.material.color = Color.red;
						continue;
					case 2:
						componentTransform.SetLocalPositionAndRotation(endPosition + Vector3.down * endPosition.y / 2f, Quaternion.Euler(90f, 0f, 0f));
						componentTransform.localScale = new Vector3(0.075f, 0.075f, endPosition.y);
						renderer.material.color = Color.green;
						continue;
					case 3:
						componentTransform.SetLocalPositionAndRotation(Vector3.forward * endPosition.z / 2f + Vector3.right * endPosition.x, Quaternion.Euler(0f, 0f, 90f));
						componentTransform.localScale = new Vector3(0.075f, 0.075f, endPosition.z);
						renderer.material.color = Color.blue;
						continue;
				}
			}
			
			RefreshUIItems(data, measurementObject);
		}

		/// <summary>
		/// Runs when the unit preference changes and rewrites only the label text; geometry is left
		/// untouched.
		/// </summary>
		void RefreshAllUIItems()
		{
			foreach (var measurementObject in GuidToMeasurement.Values)
			{
				if (measurementObject.Data is DistanceMeasurementData distanceData )
				{
					RefreshUIItems(distanceData, measurementObject);
				}
				else if(measurementObject.Data is SurfaceAreaMeasurementData surfaceAreaData)
				{
					RefreshUIItems(surfaceAreaData, measurementObject);
				}
			}
		}
		
		/// <summary>
		/// Label order matches the anchor order: label 0 shows the total length and labels 1 to 3
		/// show the per-axis components. Math.Abs makes negative offsets read as positive
		/// distances, so EndPosition (−3, 0, 4) shows X as 3.
		/// </summary>
		void RefreshUIItems(DistanceMeasurementData data, IMeasurementObject measurementObject)
		{
			var positions = data.EndPosition;
			measurementObject.UIItems[0].SetText(SnapAxis.None,
				LocalisationUnits.Displaying.DisplayDistance(Math.Abs(data.Length)));
			measurementObject.UIItems[1].SetText(SnapAxis.X,
				LocalisationUnits.Displaying.DisplayDistance(Math.Abs(positions.x)));
			measurementObject.UIItems[2].SetText(SnapAxis.Y,
				LocalisationUnits.Displaying.DisplayDistance(Math.Abs(positions.y)));
			measurementObject.UIItems[3].SetText(SnapAxis.Z,
				LocalisationUnits.Displaying.DisplayDistance(Math.Abs(positions.z)));	
		}
		
		/// <summary>
		/// A surface area is a single object on the Shapes layer with a shared material. Its
		/// MeshFilter and MeshCollider receive their mesh in OnEditSurfaceArea. It has one label,
		/// anchored to a child transform that is later moved to the record's CenterPoint, and
		/// passes null because it has no extra renderers.
		/// </summary>
		void OnCreateSurfaceArea(SurfaceAreaMeasurementData data)
		{
			// Create Object
			var obj = new GameObject(data.Name) {layer = LorsaniaLayers.Shapes};
			obj.transform.SetHPParent();
			obj.AddComponent<MeshFilter>();
			var renderer = obj.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = AssetReferences.SurfaceAreaMeasurementMaterial;
			Renderer[] renderers = { renderer };
			Collider[] colliders = new Collider[] { obj.AddComponent<MeshCollider>() };
			IMeasurementUIItem[] items =new IMeasurementUIItem[]
				{
					Instantiator.Instantiate((IMeasurementUIItem)AssetReferences.MeasurementItemPrefab, MeasurementReferences.transform )
				}
				;
			
			var centerPoint = new GameObject("SurfaceAreaMeasurementCenter").transform;
			centerPoint.SetParent(obj.transform, false);
			centerPoint.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
			Transform[] centerPoints = new [] { centerPoint };
			
			var measurement = obj.AddComponent<MeasurementObject>();
			measurement.Initialise(data, renderers, colliders, null, items, centerPoints);
			
			measurement.SetSelected(false);
			OnEditSurfaceArea(data, measurement);
			GuidToMeasurement.Add(data.GUID, measurement);
		}
		
		void OnEditSurfaceArea(SurfaceAreaMeasurementData data)
		{
			if (GuidToMeasurement.TryGetValue(data.GUID, out var measurementObject))
				OnEditSurfaceArea(data, measurementObject);
		}
		
		void OnEditSurfaceArea(SurfaceAreaMeasurementData data, IMeasurementObject measurementObject)
		{
			measurementObject.Data = data;
			measurementObject.gameObject.name = data.Name;
			data.VbTransform.Apply(measurementObject.transform);
			// Distinct drops repeated vertices before triangulation. The same mesh instance goes
			// to both the filter and the collider, so hit-testing follows the drawn shape.
			var mesh = Triangulator.MakeBaseMesh(data.Positions.Distinct().ToList());
			measurementObject.GetComponent<MeshFilter>().sharedMesh = mesh;
			measurementObject.GetComponent<MeshCollider>().sharedMesh = mesh;
			measurementObject.Renderer.material.color = data.Color.ToColor();
			measurementObject.CenterPoints[0].localPosition = data.CenterPoint;
			
			RefreshUIItems(data, measurementObject);
		}
		
		void RefreshUIItems(SurfaceAreaMeasurementData data, IMeasurementObject measurementObject)
		{
			measurementObject.UIItems[0].SetText("S", LocalisationUnits.Displaying.DisplayArea(data.SurfaceArea));
		}
		
		/// <summary>
		/// Only the colour is pushed onto the object here. Visibility is recomputed because the
		/// task IDs may have changed, but the object's name is not updated.
		/// </summary>
		void OnEditProperties(MeasurementData data)
		{
			if (GuidToMeasurement.TryGetValue(data.GUID, out var measurementObject))
			{
				measurementObject.Color = data.Color.ToColor();
				RefreshMeasurementsVisible();
			}
		}
		
		/// <summary>
		/// The map entry is removed before the object is destroyed, so per-frame updates and later
		/// lookups no longer reach it. A later restore arrives as a create event and builds a new
		/// object.
		/// </summary>
		void OnRemove(MeasurementData data)
		{
			if (GuidToMeasurement.TryGetValue(data.GUID, out var measurementObject))
			{
				GuidToMeasurement.Remove(data.GUID);
				measurementObject.Destroy();
			}
		}
		
		/// <summary>
		/// The object's transform is not touched here; the record's Transformed is called unless
		/// the event was flagged to be ignored.
		/// </summary>
		void OnTransform(MeasurementData zoneData, bool ignore)
		{
			if (!ignore)
			{
				zoneData.Transformed();
			}
		}
		
		/// <summary>
		/// Runs on every selection change and marks each object selected exactly when its Data is
		/// in the selection.
		/// </summary>
		public void RefreshSelectedMeasurements()
		{
			foreach (var kvp in GuidToMeasurement)
			{
				kvp.Value.SetSelected(Selection.Contains(kvp.Value.Data));
			}
		}
		
		IReadOnlyDictionary<string, IMeasurementObject> IMeasurementController.GuidToMeasurement => GuidToMeasurement;
		/// <summary>
		/// Setting the property reapplies visibility immediately, even when the value is unchanged.
		/// </summary>
		public bool MeasurementsVisible
		{
			get => _measurementsVisible;
			set
			{
				_measurementsVisible = value;
				RefreshMeasurementsVisible();
			}
		}
		
		private bool _measurementsVisible = true;
	}
}
