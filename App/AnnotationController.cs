/*
 * Keeps one scene object in step with each annotation in Annotations. Objects are created once GIS
 * data exists and the task state allows it, and they are destroyed on removal. Each object's
 * visibility is worked out from clipping, the global toggle and the current task set. Edits and
 * task changes made on an annotation go through AnnotationDataController, are recorded as
 * undo/redo events, and then refresh the object. The nested ObjectPlacement runs a pointer tool
 * that moves a marker under the mouse each frame and creates an annotation at the left-click hit
 * point. ObjectSpawner supplies the marker and the scene objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Quanovia.Runtime.Features.Annotations;
using Quanovia.Runtime.Common;
using VALVIDEX.Controller;
using VALVIDEX.Placement;
using VALVIDEX.Utility;

public partial class AnnotationController : IDisposable
{
    public readonly IAnnotations Annotations;
    public readonly IAnnotationParameters AnnotationParameters;
    public readonly IAnnotationDataController AnnotationDataController;
    public readonly IActiveTask ActiveTask;
    public readonly IProjectTimeline ProjectTimeline;
    public readonly IProgrammeController ProgrammeController;
    public readonly IObjectSpawner Spawner;
    public readonly IObjectSelection Selection;
    public readonly IObjectPlacement Placement;
    public readonly IUndoRedoEventSourcedController UndoRedo;
    public readonly IGisLayerController GisLayerController;
    public readonly ICurrentTasks CurrentTasks;
    public readonly ISectioningSettings SectionSettings;
    public readonly IXRModeData XRModeData;
    public readonly IXRPlayer XRPlayer;
    public readonly IMainCamera MainCamera;
    /// <summary>
    /// Holds one scene object per annotation; OnCreated adds to it, OnRemoved takes from it, and
    /// most handlers return early for annotations not in it.
    /// </summary>
    public readonly Dictionary<AnnotationPC, IAnnotationObject> AnnotationToObject = new Dictionary<AnnotationPC, IAnnotationObject>();
    /// <summary>
    /// Set only by OnProjectGisDataCreated and never reset, so nothing is created before the first
    /// GIS data event.
    /// </summary>
    private bool _gisInstantiated;
    /// <summary>
    /// True once GIS data exists and either a task is active or the programme has no included
    /// tasks. For example, with GIS loaded, 3 included tasks and no active task, it is false and
    /// creation waits for OnActiveTask.
    /// </summary>
    private bool ShouldShowAnnotations => _gisInstantiated && (ActiveTask.Value != null || !(ProgrammeController.IncludedTasks.Count > 0));
    public AnnotationController(IAnnotations annotations,
        IAnnotationParameters annotationParameters,
        IAnnotationDataController annotationDataController,
        IActiveTask activeTask,
        IProjectTimeline projectTimeline,
        IProgrammeController programmeController,
        IObjectSpawner objectSpawner,
        IObjectSelection selection,
        IObjectPlacement placement,
        IUndoRedoEventSourcedController undoRedo,
        IGisLayerController gisLayerController,
        ICurrentTasks currentTasks,
        ISectioningSettings sectionSettings,
        IXRModeData xRModeData,
        IXRPlayer xRPlayer,
        IMainCamera mainCamera)
    {
        Annotations = annotations;
        AnnotationParameters = annotationParameters;
        AnnotationDataController = annotationDataController;
        ActiveTask = activeTask;
        ProjectTimeline = projectTimeline;
        ProgrammeController = programmeController;
        Spawner = objectSpawner;
        Selection = selection;
        Placement = placement;
        UndoRedo = undoRedo;
        GisLayerController = gisLayerController;
        CurrentTasks = currentTasks;
        SectionSettings = sectionSettings;
        XRModeData = xRModeData;
        XRPlayer = xRPlayer;
        MainCamera = mainCamera;

        // Every subscription made here has a matching unsubscription in Dispose; keep the two
        // lists in step when adding events.
        Annotations.OnItemAdded += OnCreated;
        Annotations.OnItemRemoved += OnRemoved;
        Annotations.OnUpdated += OnUpdated;

        AnnotationParameters.AnnotationsVisible.OnValueChanged += SetAllAnnotationsVisible;
        Selection.AddEvents(OnAnnotationSelected, OnAnnotationDeselected);
        CurrentTasks.OnCollectionModified += OnCurrentTasksChanged;
        ProjectTimeline.ControlsVisibility.OnValueChanged += OnCurrentTasksChanged;
        SectionSettings.ClippingData.OnValueChanged += OnClippingPlanePositionSet;
        GisLayerController.OnProjectGisDataCreated += OnProjectGisDataCreated;
        ActiveTask.OnValueChangedFromTo += OnActiveTask;
        XRModeData.XRModeActive.OnValueChanged += OnXRModeChanged;
    }

    public void Dispose()
    {
        Annotations.OnItemAdded -= OnCreated;
        Annotations.OnItemRemoved -= OnRemoved;
        Annotations.OnUpdated -= OnUpdated;

        AnnotationParameters.AnnotationsVisible.OnValueChanged -= SetAllAnnotationsVisible;
        Selection.RemoveEvents(OnAnnotationSelected, OnAnnotationDeselected);
        CurrentTasks.OnCollectionModified -= OnCurrentTasksChanged;
        ProjectTimeline.ControlsVisibility.OnValueChanged -= OnCurrentTasksChanged;
        SectionSettings.ClippingData.OnValueChanged -= OnClippingPlanePositionSet;
        GisLayerController.OnProjectGisDataCreated -= OnProjectGisDataCreated;
        ActiveTask.OnValueChangedFromTo -= OnActiveTask;
        XRModeData.XRModeActive.OnValueChanged -= OnXRModeChanged;
    }

    /// <summary>
    /// Reacts only when the previous task was null, which is the case in which
    /// ShouldShowAnnotations can turn true because of the task. Switching between two tasks creates
    /// nothing.
    /// </summary>
    private void OnActiveTask(ProgrammeTask from, ProgrammeTask to)
    {
        if (from == null)
        {
            CreateAnnotations();
        }
    }

    /// <summary>
    /// The flag must be set before CreateAnnotations, because that method checks
    /// ShouldShowAnnotations.
    /// </summary>
    private void OnProjectGisDataCreated(object gisData)
    {
        _gisInstantiated = true;
        CreateAnnotations();
    }

    /// <summary>
    /// Can run several times (GIS event, first active task); duplicates are skipped inside
    /// OnCreated(AnnotationPC).
    /// </summary>
    private void CreateAnnotations()
    {
        if (!ShouldShowAnnotations)
        {
            return;
        }

        foreach (KeyValuePair<string, AnnotationPC> pair in Annotations)
        {
            OnCreated(pair);
        }
    }

    /// <summary>
    /// Handler for Annotations.OnItemAdded. Items added while ShouldShowAnnotations is false are
    /// skipped here and picked up later by CreateAnnotations.
    /// </summary>
    private void OnCreated(KeyValuePair<string, AnnotationPC> pair)
    {
        if (!ShouldShowAnnotations)
        {
            return;
        }

        OnCreated(pair.Value);
    }

    /// <summary>
    /// Returns early for an annotation already mapped, so repeated CreateAnnotations calls do not
    /// subscribe twice or spawn a second object.
    /// </summary>
    private void OnCreated(AnnotationPC annotation)
    {
        if (AnnotationToObject.ContainsKey(annotation))
        {
            return;
        }

        // These five subscriptions are removed in OnRemoved; OnReset reuses OnUpdated to redraw
        // the board from the stored data.
        annotation.OnPreview += PreviewAnnotation;
        annotation.OnApply += ApplyAnnotation;
        annotation.OnSetTasks += SetTasks;
        annotation.OnReset += OnUpdated;
        annotation.OnRemove += RemoveAnnotation;

        var annotationObject = CreateAnnotationObject(annotation);
        // The annotation must be in the map before the calls below, since
        // SetAnnotationLookAtTarget looks it up there.
        AnnotationToObject.Add(annotation, annotationObject);

        SetAnnotationLookAtTarget(annotation);
        OnSceneItemActivated(annotationObject);
        SetAnnotationSceneItemVisible(annotationObject);
    }

    private IAnnotationObject CreateAnnotationObject(AnnotationPC annotation)
    {
        // Hooks the object's hidden and activated events to the selection refresh handlers below.
        var annotationObjectPc = Spawner.CreateSceneItem();
        annotationObjectPc.Annotation = annotation;
        annotationObjectPc.OnHidden += OnSceneItemHidden;
        annotationObjectPc.OnActivated += OnSceneItemActivated;
        return annotationObjectPc;
    }

    /// <summary>
    /// Remove returns true only if the annotation was selected. In that case it is added back at
    /// once, so its selection state is unchanged while the remove/add pair is passed through the
    /// selection again.
    /// </summary>
    private void OnSceneItemHidden(IAnnotationObject annotationObject)
    {
        if (Selection.Remove(annotationObject.Annotation))
        {
            Selection.Add(annotationObject.Annotation);
        }
    }

    private void OnSceneItemActivated(IAnnotationObject annotationObject)
    {
        if (Selection.Remove(annotationObject.Annotation))
        {
            Selection.Add(annotationObject.Annotation);
        }
    }

    /// <summary>
    /// Used for Annotations.OnUpdated, annotation resets and the completion of edits; it rebuilds
    /// the board and re-applies the visibility rule.
    /// </summary>
    private void OnUpdated(AnnotationPC annotation)
    {
        if (!AnnotationToObject.TryGetValue(annotation, out var annotationObject)) return;
        annotationObject.UpdateBoardContent();
        SetAnnotationSceneItemVisible(annotationObject);
    }

    /// <summary>
    /// Shows the unapplied data on the existing object without changing the stored annotation.
    /// </summary>
    public void PreviewAnnotation(AnnotationPC annotation, AnnotationPC data)
    {
        if (!AnnotationToObject.TryGetValue(annotation, out var annotationObject)) return;
        annotationObject.SetPreviewContent(data);
    }

    /// <summary>
    /// The annotation is removed from the selection before its object is destroyed, then dropped
    /// from the map. Annotations with no object return early.
    /// </summary>
    private void OnRemoved(KeyValuePair<string, AnnotationPC> pair)
    {
        var annotation = pair.Value;
        if (!AnnotationToObject.TryGetValue(annotation, out var sceneItem)) return;

        annotation.OnPreview -= PreviewAnnotation;
        annotation.OnApply -= ApplyAnnotation;
        annotation.OnSetTasks -= SetTasks;
        annotation.OnReset -= OnUpdated;
        annotation.OnRemove -= RemoveAnnotation;
        Selection.Remove(annotation);

        Extensions.Destroy(sceneItem.gameObject);
        AnnotationToObject.Remove(annotation);
    }

    /// <summary>
    /// Only asks the data controller to delete. Scene cleanup happens in OnRemoved when Annotations
    /// raises OnItemRemoved.
    /// </summary>
    private void RemoveAnnotation(AnnotationPC annotation)
    {
        AnnotationDataController.Remove(annotation.guid);
    }

    /// <summary>
    /// Starts empty, so annotations tagged with tasks stay hidden until the first
    /// OnCurrentTasksChanged.
    /// </summary>
    private HashSet<int> _currentTaskIds = new HashSet<int>();
    /// <summary>
    /// Also runs when the timeline controls visibility changes. The set is rebuilt from
    /// CurrentTasks each time and then applied to every object.
    /// </summary>
    private void OnCurrentTasksChanged()
    {
        _currentTaskIds = CurrentTasks.Select(x => x.UniqueId).ToSet();
        SetAllAnnotationsVisible();
    }

    private void OnClippingPlanePositionSet()
    {
        SetAllAnnotationsVisible();
    }

    private void SetAllAnnotationsVisible()
    {
        foreach (var annotation in AnnotationToObject.Values)
        {
            SetAnnotationSceneItemVisible(annotation);
        }
    }

    /// <summary>
    /// Visible only when the position is not clipped, the global toggle is on, and the annotation
    /// has no task ids or shares one with the current tasks. For example, taskIds {4,7} with
    /// current {7} is shown, while current {2} is hidden.
    /// </summary>
    private void SetAnnotationSceneItemVisible(IAnnotationObject annotation)
    {
        var clipped = SectionSettings.IsClippedPosition(annotation.GetPosition());
        var taskIds = annotation.Annotation.taskIds;
        var isVisible = !clipped && AnnotationParameters.AnnotationsVisible && (taskIds.IsNullOrEmpty() || _currentTaskIds.Overlaps(taskIds));
        annotation.SetActive(isVisible);
    }

    private void OnAnnotationSelected(AnnotationPC annotation)
    {
        // Objects that are missing or inactive are not selected visually; OnSceneItemActivated
        // re-passes the selection once they show.
        if (!AnnotationToObject.TryGetValue(annotation, out var annotationObject) || !annotationObject.gameObject.activeSelf) return;

        annotationObject.Select();
    }

    private void OnAnnotationDeselected(AnnotationPC annotation)
    {
        // Also skips objects that are already destroyed, as well as inactive ones.
        if (!AnnotationToObject.TryGetValue(annotation, out var annotationObject) || annotationObject.IsNullOrDestroyed() || !annotationObject.gameObject.activeSelf) return;

        annotationObject.Deselect();
    }

    /// <summary>
    /// Ignores annotations with no scene object.
    /// </summary>
    public void ApplyAnnotation(AnnotationPC annotation, AnnotationPC data)
    {
        if (!AnnotationToObject.ContainsKey(annotation)) return;

        // The current undo group is read now, because the result callback may run later when a
        // different group is current.
        var undoRedoGroup = IUndoRedoGroup.Current;

        // Snapshot of the values before the update, used as the undo state for the redo event that
        // the result callback registers.
        var undoData = new AnnotationUpdateData()
        {
            title = annotation.title,
            description = annotation.description,
            color = annotation.color,
            fontSize = annotation.fontSize,
            isScreenspace = annotation.isScreenspace,
        };

        // The first callback receives the applied data and records it as redo paired with
        // undoData. The second callback refreshes the object.
        AnnotationDataController.Update(
            annotation.guid,
            data.title,
            data.description,
            data.color,
            data.fontSize,
            data.isScreenspace, 
            result =>
            {
                var redoEvent = new TypedEvent<AnnotationUpdateData>(result);
                UndoRedo.RegisterEvent(redoEvent, undoData, undoRedoGroup);
            }, 
            () => OnUpdated(annotation));
    }

    /// <summary>
    /// Follows the same undo/redo pattern as ApplyAnnotation, but for the annotation's task list.
    /// </summary>
    public void SetTasks(AnnotationPC annotation, HashSet<int> newTaskIds)
    {
        if (!AnnotationToObject.ContainsKey(annotation)) return;

        var undoRedoGroup = IUndoRedoGroup.Current;

        // The prior task ids are captured before SetTasks is called so that undo restores them.
        var undoData = new AnnotationSetTasksData()
        {
            taskIds = annotation.taskIds.ToSet(),
        };

        AnnotationDataController.SetTasks(
            annotation.guid,
            newTaskIds, 
            result =>
            {
                var redoEvent = new TypedEvent<AnnotationSetTasksData>(result);
                UndoRedo.RegisterEvent(redoEvent, undoData, undoRedoGroup);
            }, 
            () => OnUpdated(annotation));
    }

    /// <summary>
    /// Walks all annotations; those without a scene object are skipped by
    /// SetAnnotationLookAtTarget.
    /// </summary>
    private void OnXRModeChanged()
    {
        foreach (var annotation in Annotations.Values)
        {
            SetAnnotationLookAtTarget(annotation);
        }
    }

    /// <summary>
    /// In XR the object faces the rig transform, otherwise the main camera, and the XR flag is
    /// passed along with it.
    /// </summary>
    private void SetAnnotationLookAtTarget(AnnotationPC annotation)
    {
        if (!AnnotationToObject.TryGetValue(annotation, out var annotationObject)) return;

        annotationObject.SetLookAtTarget(
            XRModeData.XRModeActive ? XRPlayer.RigTransform : MainCamera.Camera.transform,
            XRModeData.XRModeActive);
    }

    public interface IObjectPlacement
    {
        void CancelPlacement();
        void PlaceNewAnnotation();
    }

    public interface IObjectSpawner
    {
        public AnnotationObjectPC AnnotationPlacementMarker { get; }
        public AnnotationObjectPC CreateSceneItem();
    }

    /// <summary>
    /// Pointer tool for placing new annotations. EnterPlacementMode sets the callbacks and
    /// per-frame update, a pointer up places or cancels, and CancelPlacement tears everything down.
    /// Any selection change also cancels.
    /// </summary>
    public class ObjectPlacement : IObjectPlacement, IDisposable, IPointerUpHandler
    {
        public readonly ICoroutineRunner CoroutineRunner;
        public readonly ISceneRaycaster SceneRaycaster;
        public readonly IActiveTask ActiveTask;
        public readonly IAnnotationCreationController AnnotationCreation;
        public readonly IPointerManager PointerManager;
        public readonly ISelection Selection;
        public readonly IMainCamera MainCamera;
        public readonly IObjectSpawner AnnotationPool;
        public readonly IProjectTimeline ProjectTimeline;
        /// <summary>
        /// The shared placement marker from the spawner; it is reused for every placement and
        /// hidden on cancel.
        /// </summary>
        private readonly IAnnotationObject PlacementAnchor;

        private Action<Vector3> OnPlace;
        private Action OnCancel;
        private bool _placementMode;
        public IAnnotationObject CurrentObject { get; private set; }

        public ObjectPlacement(
            ICoroutineRunner coroutineRunner,
            ISceneRaycaster sceneRaycaster,
            IActiveTask activeTask,
            IAnnotationCreationController annotationCreation, 
            IPointerManager pointerManager,
            ISelection selection,
            IMainCamera mainCamera,
            IObjectSpawner myAnnotationPool,
            IProjectTimeline projectTimeline)
        {
            CoroutineRunner = coroutineRunner;
            SceneRaycaster = sceneRaycaster;
            ActiveTask = activeTask;
            AnnotationCreation = annotationCreation;
            PointerManager = pointerManager;
            Selection = selection;
            MainCamera = mainCamera;
            AnnotationPool = myAnnotationPool;
            ProjectTimeline = projectTimeline;

            Selection.OnCollectionModified += CancelPlacement;
            PlacementAnchor = AnnotationPool.AnnotationPlacementMarker;
            PointerManager.AddHandler(PointerPriority.SceneObjectPlacement, this);
        }

        public void Dispose()
        {
            Selection.OnCollectionModified -= CancelPlacement;
            PointerManager.RemoveHandler(PointerPriority.SceneObjectPlacement, this);
        }

        /// <summary>
        /// Any previous placement is cancelled first. Selection is cleared before entering the mode
        /// because the selection change triggers CancelPlacement, which would otherwise end the new
        /// mode.
        /// </summary>
        public void PlaceNewAnnotation()
        {
            CancelPlacement();
            Selection.Clear();
            EnterPlacementMode(PlacementAnchor, () => { }, point =>
            {
                // With an active task, the timeline is clamped to it and its id is used; with
                // none, int.MinValue is passed as the task id.
                var taskId = ActiveTask.Value;
                if (taskId != null)
                {
                    ProjectTimeline.ClampCurrentDateTime(taskId);                    
                }
                AnnotationCreation.Create(taskId?.UniqueId ?? int.MinValue, point.ToVbPosition());
            }, 
            () => PlacementAnchor.gameObject.SetActive(false));
        }

        /// <summary>
        /// The setup lambda runs only if PointerTools accepts the tool. It stores the callbacks,
        /// starts UpdatePlacementPosition each frame, and returns the object the tool controls.
        /// </summary>
        private void EnterPlacementMode(IAnnotationObject anchorObject, Action onFail, Action<Vector3> onPlace, Action onCancel)
        {
            PointerTools.TrySelectTool(
                CancelPlacement, () =>
            {
                _placementMode = true;
                CurrentObject = anchorObject;
                OnPlace = onPlace;
                OnCancel = onCancel;

                CoroutineRunner.AddUpdateAction(UpdatePlacementPosition);
                return CurrentObject;
            }, onFail);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_placementMode)
            {
                PlacementModePointerUp(eventData);
            }
        }

        /// <summary>
        /// Left places and right cancels, and both consume the event. Other buttons leave placement
        /// running.
        /// </summary>
        private void PlacementModePointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                PlaceAnnotation();
                eventData.Use();
            }
            else if (eventData.button == PointerEventData.InputButton.Right)
            {
                CancelPlacement();
                eventData.Use();
            }
        }

        /// <summary>
        /// onPlace runs only on a valid hit, but placement always ends, so each placement is
        /// single-shot.
        /// </summary>
        public void PlaceAnnotation()
        {
            var result = SceneRaycaster.MouseRayCast((int)RayCastLayer.Annotation, CurrentObject.Colliders);
            if (result.IsValid)
            {
                OnPlace?.Invoke(result.Point);
            }
            CancelPlacement();
        }

        /// <summary>
        /// Safe to call when not placing. OnCancel is cleared before it is invoked, so a nested
        /// CancelPlacement (for example, from a selection change inside the callback) cannot run it
        /// twice.
        /// </summary>
        public void CancelPlacement()
        {
            PointerTools.ReleaseCurrentTool(CurrentObject);
            _placementMode = false;
            var onCancel = OnCancel;
            OnCancel = null;
            onCancel?.Invoke();
            CurrentObject = null;
            OnPlace = null;
            CoroutineRunner.RemoveUpdateAction(UpdatePlacementPosition);
        }

        /// <summary>
        /// Runs every frame while placing. The marker anchor is shown only while the mouse ray hits
        /// something.
        /// </summary>
        private void UpdatePlacementPosition()
        {
            var hitResult = SceneRaycaster.MouseRayCast((int)RayCastLayer.Annotation, CurrentObject.Colliders);
            var hasNewItem = hitResult.IsValid;
            CurrentObject.Anchor.SetActive(hasNewItem);
            if(hasNewItem)
            {
                TransformAndScalePrefab(hitResult);
            }
        }

        private void TransformAndScalePrefab(VBRaycastHit hitResult)
        {
            CurrentObject.Anchor.transform.position = hitResult.Point;

            if (CurrentObject.PanelTransform)
            {
                CurrentObject.PanelTransform.position = (hitResult.Point + CurrentObject.Annotation.boardOffset.ToVector3());
            }

            // Scale grows with camera distance and field of view to keep a steady on-screen size.
            // For example, 50 units away at 60° gives 50 × 0.0002 × 60 = 0.6.
            var scale = (MainCamera.Camera.transform.position - CurrentObject.Anchor.transform.position).magnitude * 0.0002f * MainCamera.Camera.fieldOfView;
            CurrentObject.Anchor.transform.localScale = Vector3.one * scale;
        }

        private void CancelHidden(IAnnotationObject annotationObject)
        {
            CancelPlacement();
        }

        /// <summary>
        /// CurrentObject is cleared first, so ReleaseCurrentTool receives default rather than the
        /// removed object.
        /// </summary>
        private void OnObjectRemoved(IAnnotationObject annotationObject)
        {
            CurrentObject = default;
            CancelPlacement();
        }
    }

    public class ObjectSpawner : IObjectSpawner
    {
        public readonly IAssetReferencesPC AssetReferences;
        public readonly IInstantiator Instantiator;
        public readonly IMainCamera MainCamera;
        private readonly AnnotationObjectPC AnnotationItemPrefab;
        public AnnotationObjectPC AnnotationPlacementMarker { get; private set; }

        public ObjectSpawner(IAssetReferencesPC assetReferences, IInstantiator instantiator, IMainCamera mainCamera)
        {
            AssetReferences = assetReferences;
            Instantiator = instantiator;
            MainCamera = mainCamera;
            AnnotationItemPrefab = (AnnotationObjectPC)AssetReferences.AnnotationItemPrefab;
            // The placement marker is created once here with no parent and shared by every
            // placement.
            AnnotationPlacementMarker = Instantiator.Instantiate<AnnotationObjectPC>(AssetReferences.AnnotationPlacementMarker, (Transform)null);
        }

        /// <summary>
        /// Each call makes a new instance from the item prefab, parents it with SetHPParent and
        /// gives it the main camera.
        /// </summary>
        public AnnotationObjectPC CreateSceneItem()
        {
            var clone = Instantiator.Instantiate<AnnotationObjectPC>(AnnotationItemPrefab);
            clone.transform.SetHPParent();
            clone.SetCamera(MainCamera.Camera);
            return clone;
        }
    }

    public interface IObjectSelection : ITypedSelection<AnnotationPC> { }

    /// <summary>
    /// Selection view typed to AnnotationPC, built over the shared ISelection.
    /// </summary>
    public class ObjectSelection : TypedSelection<AnnotationPC>, IObjectSelection
    {
        public ObjectSelection(ISelection selection) : base(selection){ }
    }
}
