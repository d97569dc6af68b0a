/*
 * Sets up the dependency-injection bindings for the PC project scene. InstallBindings runs the
 * base installer and lets an optional injected source add its own bindings. It then binds
 * interfaces taken from scene components and a long list of new-instance services. Next the
 * private Bind* helpers add one feature area at a time, and finally it clears
 * Deets.ReadonlyFieldOverrides and hands over to DashboardInstaller. A few bindings go straight to
 * the Zenject container: delegates that find the ArcGIS camera when they are called, a transient
 * mesh trigger, and the loading screen view, which is bound only if one exists at install time.
 */
using Lorsania.Unity;
using Lorsania.Builder;
using Quanovia.Runtime.Features.Annotations;
using TELSANIA;
using TELSANIA.Library;
using TELSANIA.Resources;
using VALVIDEX;
using VALVIDEX.Controller;

public class ProjectSceneInstallerPC : VBSceneInstaller
{
	/// <summary>
	/// Optional injection: when nothing is bound for it, the field stays null and InstallBindings
	/// skips the project-specific step through the null-conditional call.
	/// </summary>
	[InjectOptional] readonly IProjectInstallerSource _projectInstallerSource;

	public override void InstallBindings()
	{
		// Base bindings go in first, before anything this scene adds.
		base.InstallBindings();

		// Passes this installer to the optional source so it can add its own bindings.
		// ProjectSceneSourceInstallerPro, for example, binds SunController and SunSettings through
		// the installer it receives. With no source, this line does nothing.
		_projectInstallerSource?.InstallProjectScene(this);

		// Reference core interfaces, including interfaces driven by Project scene objects.
		BindFromComponent<IApplicationEvents>();
		BindFromComponent<IContextualInput>();
		BindFromComponent<IExportTimelineView>();
		BindFromComponent<IFocusCamera>();
		BindFromComponent<IFolderLocationPopup>();
		BindFromComponent<IHistoryView>();
		BindFromComponent<IMeasurementReferences>();
		BindFromComponent<IMainCanvas>();
		BindFromComponent<INamedResources>();
		BindFromComponent<INotificationIconView>();
		BindFromComponent<IOrbitCamera>();
		BindFromComponent<IPreferencesPopup>();
		BindFromComponent<IPPVolume>();
		BindFromComponent<ISceneDropZone>();
		BindFromComponent<ISceneOverlayCanvas>();
		BindFromComponent<ISun>();
		BindFromComponent<ITooltipSystemView>();
		BindFromComponent<ITooltipUserInputPanel>();

		// Scene objects
		BindNewInstance<BackgroundTaskRunner>();
		BindNewInstance<BumpInputController>();
		BindNewInstance<CameraMode>();
		BindNewInstance<CameraModeController>();
		BindNewInstance<CameraScreenshotController>();
		BindNewInstance<ClipboardHotkeyController>();
		BindNewInstance<CRSApi>();
		BindNewInstance<CRSLookupController>();
		BindNewInstance<DefaultCameraLocationController>();

		// DistributableObjects and its nested Controller are bound side by side, the same pattern
		// used later for ActiveTask, StreamTimeline, SensGridModels and the other nested
		// Controller types.
		BindNewInstance<DistributableObjects>();
		BindNewInstance<DistributableObjects.Controller>();

		BindNewInstance<EventServiceMonitorController>();
		BindNewInstance<ExitProjectController>();
		BindNewInstance<FileBrowserObject>();
		BindNewInstance<FileDragAndDrop>();
		BindNewInstance<FocusResourceTask>();
		BindNewInstance<GisDataController>();
		BindNewInstance<GisLayerAuth>();
		BindNewInstance<GisLayerController>();
		BindNewInstance<GisMapLoadTimeoutController>();
		BindNewInstance<GisPrefs>();
		BindNewInstance<GisStatus>();
		BindNewInstance<GisTiles>();
		BindNewInstance<GisVisibilityController>();
		BindNewInstance<HistoryDataController>();
		BindNewInstance<HistoryController>();
		BindNewInstance<Instantiator>();
		BindNewInstance<LocalImportedModelDeleteController>();
		BindNewInstance<TransformGizmoMode>();
		BindNewInstance<TransformGizmoModeController>();
		BindNewInstance<Toast>();
		BindNewInstance<ModelImportController>();
		BindNewInstance<ModelVisibilityController>();
		BindNewInstance<NotificationIconController>();
		BindNewInstance<Notifications>();
		BindNewInstance<ObjectStorageService>();
		BindNewInstance<PerformanceWatcher>();
		BindNewInstance<ProgrammeController>();
		BindNewInstance<VALVIDEX.Controller.ProgrammeDataController>();
		BindNewInstance<VALVIDEX.Controller.ProgrammeDataEventControllerPC>();
		BindNewInstance<ProgrammeExport.ProgrammeExportReferences>();
		BindNewInstance<ProgrammeExportController>();
		BindNewInstance<ProgrammeLinksEditReadyController>();
		BindNewInstance<ProjectDataStructureFilterController>();
		BindNewInstance<ProjectObjectSceneDropZoneController>();
		BindNewInstance<ProjectObjectTaskLinks>();
		BindNewInstance<ProjectScenePCTestingController>();
		BindNewInstance<ProjectVersionKickerController>();

		BindNewInstance<ProgrammeStateBlockerData>();

		BindNewInstance<Preferences>();
		BindNewInstance<ResourceMobilizationActions>();
		BindNewInstance<SaucyDataController>();
		BindNewInstance<SceneDropZoneControllerReferences>();
		BindNewInstance<VALVIDEX.Placement.SceneRaycaster>();
		BindNewInstance<VALVIDEX.Placement.SharedDeferAgent>();
		BindNewInstance<VALVIDEX.Utility.SharedSmallFeaturesCuller>();
		BindNewInstance<SkyboxController>();
		BindNewInstance<SoundController>();
		BindNewInstance<TaskElementConflictDetection>();
		BindNewInstance<TaskVisibility>();
		BindNewInstance<TaskVisibilityController>();
		BindNewInstance<VALVIDEX.Api.Forge.ThreeLeggedForgeApi>();
		BindNewInstance<TooltipController>();
		BindNewInstance<VideoCodecWarning>();
		BindNewInstance<WarningPrefs>();
		BindNewInstance<WebRequester>();

		// Feature groups follow, and each helper adds the bindings for one area. BindReviewToolbox
		// in turn pulls in augmented reality and sequences.
		BindAnimation();
		BindAnnotations();
		BindArcGIS();
		BindAutomations();
		BindBimImport();
		BindBimLinkVisualisation();
		BindCameras();
		BindResources();
		BindHierarchy();
		BindHistogram();
		BindMarquee();
		BindMaterials();
		BindPrefabs();
		BindProjectObjects();
		BindProjectUsers();
		BindProjectLoadingScreen();
		BindResourceParenting();
		BindReviewToolbox();
		BindSceneState();
		BindSectioning();
		BindSelection();
		BindSelectionSets();
		BindShapeTools();
		BindSnap();
		BindStreaming();
		BindTaskSelection();
		BindTimeline();
		BindTransform();
		BindUndoRedo();
		BindViewStates();
		BindZones();

		// Must occur before anything that relies on these overrides runs. InstallBindings() guarantees that.
		Deets.ReadonlyFieldOverrides.ClearAllOverrides();

		// Dashboard bindings are added last, after the overrides have been cleared.
		DashboardInstaller.InstallBindings(this);
	}

	/// <summary>
	/// Resource keyframe animation: clipboard, editor, interpolation and selection, with
	/// controllers for the editor and interpolation, plus resource movement.
	/// </summary>
	void BindAnimation()
	{
		BindNewInstance<ResourceKeyframeClipboard>();
		BindNewInstance<ResourceKeyframeEditor>();
		BindNewInstance<ResourceKeyframeEditorController>();
		BindNewInstance<ResourceKeyframeInterpolation>();
		BindNewInstance<ResourceKeyframeInterpolationController>();
		BindNewInstance<ResourceKeyframeSelection>();
		BindNewInstance<ResourceMovementController>();
	}

	/// <summary>
	/// Annotation data, parameters and selection, together with the controllers that create, delete
	/// and act on annotations and the nested spawner, selection and placement helpers of
	/// AnnotationController.
	/// </summary>
	void BindAnnotations()
	{
		BindNewInstance<Annotations>();
		BindNewInstance<AnnotationParameters>();
		BindNewInstance<AnnotationSelection>();
		BindNewInstance<AnnotationDeleteController>();
		BindNewInstance<AnnotationCreationController>();
		BindNewInstance<AnnotationDataController>();
		BindNewInstance<AnnotationContextActions>();
		BindNewInstance<AnnotationController>();
		BindNewInstance<AnnotationController.ObjectSpawner>();
		BindNewInstance<AnnotationController.ObjectSelection>();
		BindNewInstance<AnnotationController.ObjectPlacement>();
	}

	/// <summary>
	/// Binds the ArcGIS raycaster, coordinate converter and two camera delegates. Both delegates
	/// read the VBArcGISCameraComponent instance when they are invoked, not at install time, so the
	/// camera only has to exist by the time a consumer calls them.
	/// </summary>
	void BindArcGIS()
	{
		// Install per-project objects
		BindNewInstance<VALVIDEX.Placement.ArcGisRaycaster>();
		BindNewInstance<GisCoordinateConverter>();
		BindNewInstance<VCRedistErrorHandler>();

		// We use ICamera to avoid direct dependencies

		// this will fail if the ArcGIS scene is set up differently to how we expect
		Container.Bind<ICamera.GetCameraDelegate>().FromInstance(() => VALVIDEX.Utility.InstanceBehaviour<VBArcGISCameraComponent>.Instance);

		// Captured by the NormalModeGetter lambda below and shared across every call to it. It
		// stays null until a call finds the ArcGIS camera instance and its controller component.
		VBArcGISCameraControllerComponent normalCamera = null; // cache so we don't need to retrieve the component every frame

		// this will fail if the ArcGIS scene is set up differently to how we expect
		Container.Bind<CameraModeController.NormalModeGetter>()
			.FromInstance(() => {
				// Looks the component up only while nothing is cached and the camera instance
				// exists. For example, a call made before the ArcGIS camera exists returns null.
				// The first call after it exists runs TryGetComponent and caches the result, and
				// later calls return the cached reference with no lookup. If TryGetComponent finds
				// nothing, normalCamera stays null and the lookup is tried again on the next call.
				if(normalCamera == null && VALVIDEX.Utility.InstanceBehaviour<VBArcGISCameraComponent>.Instance != null)
					VALVIDEX.Utility.InstanceBehaviour<VBArcGISCameraComponent>.Instance.TryGetComponent(out normalCamera);

				return normalCamera;
			})
			.AsSingle();
	}

	/// <summary>
	/// Augmented reality views, visibility sets, publishing, the ground anchor and location
	/// markers. It is called only from BindReviewToolbox, not directly from InstallBindings.
	/// </summary>
	void BindAugmentedReality()
	{
		// Reference interfaces by components that we create
		BindFromComponent<IArGroundAnchorView>();

		// Install per-project objects
		BindNewInstance<ActiveArView>();
		BindNewInstance<VisibilitySetCoordinator>();
		BindNewInstance<VisibilitySetSelection>();
		BindNewInstance<VisibilitySetSelectionController>();
		BindNewInstance<ArViewSelection>();
		BindNewInstance<ArViewSelectionController>();
		BindNewInstance<ARViewsDeleteController>();
		BindNewInstance<ProjectArViewDataController>();
		BindNewInstance<ArPublishSettingsController>();
		BindNewInstance<ArPublishController>();
		BindNewInstance<ArGroundAnchor>();
		BindNewInstance<LocationMarkerSettings>();
		BindNewInstance<LocationMarkers>();
		BindNewInstance<LocationMarkersController>();
		BindNewInstance<LocationMarkerDeleteController>();
		BindNewInstance<LocationMarkerCoordinator>();
		BindNewInstance<LocationMarkerSelection>();
		BindNewInstance<LocationMarkerSelectionController>();
	}

	/// <summary>
	/// Automation definitions and instances, each with its controller, plus the definition
	/// downloader and the generator.
	/// </summary>
	void BindAutomations()
	{
		BindNewInstance<Automation.AutomationDefinitions>();
		BindNewInstance<Automation.AutomationDefinitionsController>();
		BindNewInstance<Automation.AutomationDefinitionDownloader>();
		BindNewInstance<Automation.AutomationGenerator>();
		BindNewInstance<Automation.AutomationInstances>();
		BindNewInstance<Automation.AutomationInstancesController>();
	}

	/// <summary>
	/// Model import services, covering the BIM 360 and Brimeto sources plus the project file and
	/// thumbnail handling.
	/// </summary>
	void BindBimImport()
	{
		BindNewInstance<ModelImportSettings>();
		BindNewInstance<Bim360Api>();
		BindNewInstance<BrimetoApi>();
		BindNewInstance<ProjectModels>();
		BindNewInstance<ProjectModelThumbnails>();
		BindNewInstance<ProjectModelsController>();
		BindNewInstance<ProjectFileSelection>();
		BindNewInstance<ProjectFileContextActions>();
		BindNewInstance<ProjectFileUploader>();
		BindNewInstance<ImportableSelection>();
		BindNewInstance<ImportableSelectionController>();
	}

	/// <summary>
	/// The BIM link visualisation view item interface comes from a component, followed by the
	/// prefs, the settings library, the visualisation list and its controller.
	/// </summary>
	void BindBimLinkVisualisation()
	{
		BindFromComponent<IBimLinkVisualisationViewItem>();
		BindNewInstance<BimCvsPrefs>();
		BindNewInstance<BimLinkVisualisations>();
		BindNewInstance<BimCvsSettingsLibrary>();
		BindNewInstance<BimLinkVisualisationController>();
	}

	/// <summary>
	/// Main and overlay camera interfaces, both taken from components.
	/// </summary>
	void BindCameras()
	{
		BindFromComponent<IMainCamera>();
		BindFromComponent<IOverlayCamera>();
	}

	/// <summary>
	/// Resource library, model loading with its nested References, assignment models and cache,
	/// plus instantiation and drop-zone handling for resources.
	/// </summary>
	void BindResources()
	{
		BindNewInstance<ResourceLibrary>();
		BindNewInstance<TELSANIA.Resources.ResourceModelLoader.References>();
		BindNewInstance<TELSANIA.Resources.ResourceModelLoader>();
		BindNewInstance<TELSANIA.Resources.ResourceAssignmentModels>();
		BindNewInstance<TELSANIA.Resources.ResourceCache>();
		BindNewInstance<ResourceInstantiationController>();
		BindNewInstance<ResourceSceneDropZoneController>();
	}

	void BindHierarchy()
	{
		BindNewInstance<HierarchyViewItemEvents>();
		BindNewInstance<HierarchyControllerPC>();
		BindNewInstance<HierarchyPreferences>();
		BindNewInstance<CustomHierarchyController>();
		BindNewInstance<SceneHierarchyPC>();
	}

	void BindHistogram()
	{
		// Install per-project objects
		BindNewInstance<HistogramController>();
		BindNewInstance<Histogram>();
	}

	/// <summary>
	/// Marquee selection for resources, project objects and sub-selections, plus frustum mesh
	/// generation and querying. IDeferredMeshTrigger is bound as transient, with
	/// DeferredMeshTrigger.CreateTrigger as its factory, so each injection of it gets a new trigger
	/// rather than a shared one.
	/// </summary>
	void BindMarquee()
	{
		BindNewInstance<MarqueeSelector>();
		BindNewInstance<ResourceMarquee>();
		BindNewInstance<ProjectObjectMarquee>();
		BindNewInstance<SubSelectionMarquee>();
		BindNewInstance<SubSelectionMarqueeController>();
		BindNewInstance<FrustumVolumeMeshGenerator>();
		BindNewInstance<FrustumQueryController>();

		// Avoid polluting installer with a bunch of singletons per project
		Container.Bind<IDeferredMeshTrigger>()
			.To<DeferredMeshTrigger>()
			.FromMethod(DeferredMeshTrigger.CreateTrigger)
			.AsTransient(); // no sharing intentionally;
	}

	/// <summary>
	/// Material library and data, with deletion, selection, per-material customisation and global
	/// settings controllers.
	/// </summary>
	void BindMaterials()
	{
		// Install per-project objects
		BindNewInstance<MaterialLibrary>();
		BindNewInstance<MaterialDatas>();
		BindNewInstance<MaterialDatasController>();
		BindNewInstance<MaterialsDeleteController>();
		BindNewInstance<MaterialSelection>();
		BindNewInstance<MaterialSelectionController>();
		BindNewInstance<MaterialCustomizationController>();
		BindNewInstance<GlobalMaterialSettingsController>();
	}

	void BindPrefabs()
	{
		BindNewInstance<PrefabCreateController>();
		BindNewInstance<PrefabDefinitionActions>();
		BindNewInstance<PrefabResourceDeleteController>();
		BindNewInstance<PrefabDefinitions>();
		BindNewInstance<PrefabDefinitionsController>();
		BindNewInstance<PrefabDefinitionsCreateController>();
		BindNewInstance<PrefabInstances>();
		BindNewInstance<PrefabInstancesController>();
		BindNewInstance<PrefabThumbnails>();
	}

	/// <summary>
	/// Project object controllers, data, manager, references and the PC loader, plus the TrimBim,
	/// direct, BIM 360 and SVF model downloaders.
	/// </summary>
	void BindProjectObjects()
	{
		BindNewInstance<ProjectObjectControllerPC>();
		BindNewInstance<ProjectObjectDataController>();
		BindNewInstance<VALVIDEX.Placement.ResourceProjectObjectController>();
		BindNewInstance<ProjectObjectManager>();
		BindNewInstance<ProjectObjectReferences>();
		BindNewInstance<VALVIDEX.Placement.SceneSelectionController>();
		BindNewInstance<ProjectObjectDeleteController>();
		BindNewInstance<ProjectObjectDataDeleteController>();
		BindNewInstance<ProjectObjectLoaderPC>();
		BindNewInstance<TrimBimModelDownloader>();
		BindNewInstance<DirectModelDownloader>();
		BindNewInstance<Bim360ModelDownloader>();
		BindNewInstance<SvfModelDownloader>();
	}

	void BindProjectUsers()
	{
		BindNewInstance<ProjectUsersController>();
		BindNewInstance<ProjectUserSelection>();
		BindNewInstance<ProjectUserDeleteController>();
	}

	/// <summary>
	/// Binds ProjectLoadingScreenController only when the view itself could be bound. If
	/// IProjectLoadingScreenView.Current is null or destroyed at install time, neither the view nor
	/// the controller is bound.
	/// </summary>
	void BindProjectLoadingScreen()
	{
		if(!TryBindProjectLoadingScreen(Container))
			return;

		BindNewInstance<ProjectLoadingScreenController>();
	}

	/// <summary>
	/// Binds IProjectLoadingScreenView.Current into the given container as a single shared instance
	/// and returns true. When there is no live view, it returns false and binds nothing. Because it
	/// is public and static and takes the container as a parameter, it can be used outside this
	/// installer.
	/// </summary>
	public static bool TryBindProjectLoadingScreen(Zenject.DiContainer container)
	{
		// Read once, at install time; a view that appears later is not picked up by this binding.
		var screen = IProjectLoadingScreenView.Current;

		if(screen.IsNullOrDestroyed(true))
			return false;

		// BindInterfacesAndSelfTo registers the view under IProjectLoadingScreenView and each
		// interface that interface inherits, all resolving to this one screen object.
		container
			.BindInterfacesAndSelfTo<IProjectLoadingScreenView>() // this makes project scene installers that we don't own happy
			.FromInstance(screen)
			.AsSingle();

		return true;
	}

	void BindResourceParenting()
	{
		BindNewInstance<TELSANIA.Resources.ResourceParentIndicatorController>();
		BindNewInstance<Transformers>();
	}

	/// <summary>
	/// These are the only calls to BindAugmentedReality and BindSequences, so both areas are bound
	/// as part of this group.
	/// </summary>
	void BindReviewToolbox()
	{
		BindAugmentedReality();

		BindSequences();
	}

	void BindSceneState()
	{
		BindNewInstance<SceneFilterController>();
		BindNewInstance<SceneFilterSettings>();
		BindNewInstance<SceneViewState>();
	}

	void BindSectioning()
	{
		// Install per-project objects
		BindNewInstance<SectioningSettings>();
		BindNewInstance<SectioningController>();
		BindNewInstance<SectioningSelectionController>();
		BindNewInstance<SectioningToolController>();
	}

	/// <summary>
	/// Selection state for each selectable kind, the selected and last-selected trackers, selection
	/// bounds, mesh and context actions, and the controllers that act on selections, including
	/// several delete controllers and sub-selection handling.
	/// </summary>
	void BindSelection()
	{
		BindNewInstance<SelectionController>();
		BindNewInstance<AutomationDefinitionSelection>();
		BindNewInstance<ResourceInstanceSelection>();
		BindNewInstance<ProjectObjectDataSelection>();
		BindNewInstance<ProjectObjectSelection>();
		BindNewInstance<ProgrammeResourceSelection>();
		BindNewInstance<ResourceDataSelection>();
		BindNewInstance<SectioningSelection>();
		BindNewInstance<ShapeSelection>();
		BindNewInstance<TransformableSelection>();
		BindNewInstance<SelectedProgrammeResource>();
		BindNewInstance<SelectedResourceData>();
		BindNewInstance<LastSelectedProgrammeResource>();
		BindNewInstance<LastSelectedResourceTaskAssignment>();
		BindNewInstance<SelectionBounds>();
		BindNewInstance<SelectionContextActions>();
		BindNewInstance<SelectionMeshController>();
		BindNewInstance<SelectionSetCreationController>();
		BindNewInstance<SelectionSetDataController>();
		BindNewInstance<KeyboardSelectionTypeController>();
		BindNewInstance<ShapeSelectionController>();
		BindNewInstance<ResourceKeyframeDeleteController>();
		BindNewInstance<ResourceInstanceDeleteController>();
		BindNewInstance<ProgrammeResourceDeleteController>();
		BindNewInstance<ResourceEventSelectionController>();
		BindNewInstance<ResourceInstanceSelectionController>();
		BindNewInstance<ResourceTaskAssignments>();
		BindNewInstance<DeselectionController>();
		BindNewInstance<SubSelection>();
		BindNewInstance<SubSelectionController>();
		BindNewInstance<SubSelectionSceneView>();
	}

	void BindSelectionSets()
	{
		// Install per-project objects
		BindNewInstance<SelectionSetController>();
		BindNewInstance<SelectionSetContextActions>();
		BindNewInstance<SelectionSetsDeleteController>();
		BindNewInstance<SelectionSetSelection>();
		BindNewInstance<SelectionSetSelectionController>();
	}

	/// <summary>
	/// Sequence state and selection, recording, data, keyframe dragging, interpolation, selection
	/// and deletion, plus the CameraCaptureEncoder Creator.
	/// </summary>
	void BindSequences()
	{
		// Install per-project objects
		BindNewInstance<ActiveSequence>();
		BindNewInstance<SequenceSelection>();
		BindNewInstance<SequenceSelectionController>();
		BindNewInstance<SequenceDeleteController>();
		BindNewInstance<FFmpeg.AutoGen.CameraCaptureEncoder.Creator>();
		BindNewInstance<SequencesEvents>();
		BindNewInstance<SequenceRecordingController>();
		BindNewInstance<SequencesDataController>();
		BindNewInstance<SequencesController.KeyframeDragger>();
		BindNewInstance<SequencesController.KeyframeInterpolator>();
		BindNewInstance<SequenceKeyframeDeleteController>();
		BindNewInstance<SequenceKeyframeSelectionController>();
		BindNewInstance<SequenceKeyframeSelection>();
	}

	/// <summary>
	/// The view interfaces come from components first, then the shared tool state, target,
	/// snapping, selection, contextual input and the delete and pointer-cancel controllers.
	/// </summary>
	void BindShapeTools()
	{
		// Reference interfaces by components that we create
		BindFromComponent<IAreaMeasurementToolView>();
		BindFromComponent<IBoxToolView>();
		BindFromComponent<ICylinderToolView>();
		BindFromComponent<IPathToolView>();
		BindFromComponent<IPolygonToolView>();

		BindNewInstance<ShapeTools>();
		BindNewInstance<ShapeToolsController>();
		BindNewInstance<ShapeToolContextualInput>();
		BindNewInstance<ShapeToolReferences>();
		BindNewInstance<ShapeToolSelection>();
		BindNewInstance<ShapeDeleteController>();
		BindNewInstance<ShapeToolState>();
		BindNewInstance<ShapeToolSnapping>();
		BindNewInstance<ShapeToolTarget>();
		BindNewInstance<ToolController>();
		BindNewInstance<CancelPointerToolOnDrag>();
	}

	void BindSnap()
	{
		BindNewInstance<SnapSettings>();
		BindNewInstance<SnapSettingsHotkeys>();
	}

	/// <summary>
	/// Stream object selection and settings, the stream timeline with its filter, live mode and
	/// playback, stream models and animation, timeline sync, and the SensGrid API, models, alerts
	/// and SignalR alert events.
	/// </summary>
	void BindStreaming()
	{
		BindNewInstance<InstrumentsTimelineFilter>();
		BindNewInstance<LorsaniaSensGridAlertSelection>();
		BindNewInstance<LorsaniaSensGridAlertSelectionController>();
		BindNewInstance<SensGridAlertsController>();
		BindNewInstance<StreamObjectSettings>();
		BindNewInstance<StreamObjectSelection>();
		BindNewInstance<StreamObjectSelectionController>();
		BindNewInstance<StreamedObjectDeleteController>();
		BindNewInstance<LorsaniaSensGridProjectSelection>();
		BindNewInstance<LorsaniaSensGridProjectSelection.Controller>();
		BindNewInstance<TwinProjectDeleteController>();
		BindNewInstance<StreamObjectDataController>();
		BindNewInstance<StreamTimeline>();
		BindNewInstance<StreamTimeline.Controller>();
		BindNewInstance<StreamTimelineFilter>();
		BindNewInstance<StreamTimelineLiveMode>();
		BindNewInstance<StreamTimelinePlaybackControls>();
		BindNewInstance<StreamTimelinePlaybackController>();
		BindNewInstance<StreamModels>();
		BindNewInstance<StreamModels.Controller>();
		BindNewInstance<StreamObjectFollower>();
		BindNewInstance<StreamAnimation>();
		BindNewInstance<TimelineSync>();
		BindNewInstance<TimelineSyncController>();
		BindNewInstance<SensGridAPI>();
		BindNewInstance<SensGridModels>();
		BindNewInstance<SensGridModels.Controller>();
		BindNewInstance<SensGridAlertsEventSignalR>();
		BindNewInstance<LaBDataController>();
	}

	void BindTaskSelection()
	{
		BindNewInstance<TaskDeleteController>();
		BindNewInstance<SelectableTaskSelectionController>();
		BindNewInstance<SelectableTaskSelection>();
	}

	/// <summary>
	/// Timeline state: ActiveTask, CurrentTasks, LinkedTasks, ProgrammeTasks and ProjectTimelinePC
	/// are each bound together with their nested Controller, followed by filters, settings and time
	/// span views.
	/// </summary>
	void BindTimeline()
	{
		// Install per-project objects
		BindNewInstance<ActiveTask>();
		BindNewInstance<ActiveTask.Controller>();
		BindNewInstance<CurrentTasks>();
		BindNewInstance<CurrentTasks.Controller>();
		BindNewInstance<LinkedTasks>();
		BindNewInstance<LinkedTasks.Controller>();
		BindNewInstance<ProgrammeTasks>();
		BindNewInstance<ProgrammeTasks.Controller>();
		BindNewInstance<ProjectTimelinePC>();
		BindNewInstance<ProjectTimelinePC.Controller>();
		BindNewInstance<ProjectTimelineWarning>();
		BindNewInstance<TaskFilters>();
		BindNewInstance<TaskTimelineSettings>();
		BindNewInstance<TimeSpanViews>();
	}

	/// <summary>
	/// The gizmo interface comes from a component, then selectable transformables, the
	/// transformable controller with its ground snapping, the gizmo controller and snap settings.
	/// </summary>
	void BindTransform()
	{
		// Reference interfaces by components that we create
		BindFromComponent<RuntimeGizmos.ITransformGizmo>();

		BindNewInstance<SelectableTransformables>();
		BindNewInstance<VALVIDEX.Placement.TransformableController>();
		BindNewInstance<VALVIDEX.Placement.TransformableController.GroundSnapController>();
		BindNewInstance<TransformGizmoController>();
		BindNewInstance<VALVIDEX.Placement.TransformSnapSettingsController>();
	}

	/// <summary>
	/// Undo/redo service with an event-sourced controller and a hotkey controller.
	/// </summary>
	void BindUndoRedo()
	{
		BindNewInstance<UndoRedo>();
		BindNewInstance<UndoRedoEventSourcedController>();
		BindNewInstance<UndoRedoHotkeyController>();
	}

	void BindViewStates()
	{
		// Install per-project objects
		BindNewInstance<ViewStateSettings>();
		BindNewInstance<ViewStateSelection>();
		BindNewInstance<ViewStateSelectionController>();
		BindNewInstance<ViewStateController>();
		BindNewInstance<ViewStateDataController>();
		BindNewInstance<ViewStateDeleteController>();
		BindNewInstance<ViewStateScreenshotController>();
	}

	/// <summary>
	/// Measurements, paths, shapes and work zones, each with an object controller and a data
	/// controller, plus ShapesInActiveTask and its nested Controller.
	/// </summary>
	void BindZones()
	{
		BindNewInstance<MeasurementController>();
		BindNewInstance<MeasurementDataController>();
		BindNewInstance<PathController>();
		BindNewInstance<PathDataController>();
		BindNewInstance<ShapeDataController>();
		BindNewInstance<ShapeObjectController>();
		BindNewInstance<WorkZoneController>();
		BindNewInstance<WorkZoneDataController>();
		BindNewInstance<ShapesInActiveTask>();
		BindNewInstance<ShapesInActiveTask.Controller>();
	}
}
