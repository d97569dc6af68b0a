/*
 * Drives editing of a single AR view: the controller keeps an editable copy in ActiveArView,
 * compares it to a stored snapshot to detect unsaved changes, and writes it through the data
 * controller as a draft or as a publishing record. The constructor subscribes handlers to data,
 * view, anchor and input events, and Dispose removes each of them and then resets the anchor,
 * selection, trackers and active view. Both ways of starting an edit, EditNewItem and EditItem,
 * end in Initialize, which syncs the UI and trackers and then takes the snapshot. Ground anchor
 * moves go through undo/redo and recompute the per-object and per-marker offsets measured from the
 * anchor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

public class ArEditorController : IDisposable
{
  public readonly IActiveArView ActiveArView;
  public readonly IArEditorView View;
  public readonly IProjectArViewDataController DataController;
  public readonly IProjectTimeline ProjectTimeline;
  public readonly IProjectObjectManager ProjectObjectManager;

  public readonly IVisibilitySetCoordinator VisibilitySetCoordinator;
  public readonly ILocationMarkers LocationMarkers;
  public readonly ILocationMarkerCoordinator MarkerCoordinator;
  public readonly IArGroundAnchor GroundAnchor;
  public readonly IGroundAnchorSelection GroundAnchorSelection;
  public readonly ILocationMarkerSettings LocationMarkerSettings;

  public readonly IArPublishSettingsController PublishSettingsController;
  public readonly IArPublishController PublishController;
  public readonly IUndoRedo UndoRedo;
  public readonly IArViewTimeDataGatherer ArViewTimeDataGatherer;
  public readonly IAssetReferencesPC AssetReferences;

  /// <summary>
  /// Guid of the draft record that saves overwrite; while null, the next SaveChanges creates a
  /// record and stores its guid here.
  /// </summary>
  public string DraftGUID { get; private set; }
  /// <summary>
  /// Starts with an empty delegate so it can be raised without a null check.
  /// </summary>
  public event Action OnBack = () => { };

  /// <summary>
  /// Every subscription made here has a matching removal in Dispose, so the controller reacts to
  /// events only between construction and disposal.
  /// </summary>
  public ArEditorController
  (
    IActiveArView activeArView,
    IArEditorView view,
    IProjectArViewDataController dataController,
    IProjectTimeline projectTimeline,
    IProjectObjectManager projectObjectManager,
    IVisibilitySetCoordinator visibilitySetCoordinator,
    ILocationMarkers locationMarkers,
    ILocationMarkerCoordinator markerCoordinator,
    IArGroundAnchor groundAnchor,
    IGroundAnchorSelection groundAnchorSelection,
    IArPublishSettingsController publishSettingsController,
    IArPublishController publishController,
    IUndoRedo undoRedo,
    IArViewTimeDataGatherer arViewTimeDataGatherer,
    ILocationMarkerSettings locationMarkerSettings,
    IAssetReferencesPC assetReferences
  )
  {
    ActiveArView = activeArView;
    View = view;
    DataController = dataController;
    ProjectTimeline = projectTimeline;
    ProjectObjectManager = projectObjectManager;
    VisibilitySetCoordinator = visibilitySetCoordinator;
    LocationMarkers = locationMarkers;
    MarkerCoordinator = markerCoordinator;
    GroundAnchor = groundAnchor;
    GroundAnchorSelection = groundAnchorSelection;
    LocationMarkerSettings = locationMarkerSettings;
    PublishSettingsController = publishSettingsController;
    PublishController = publishController;
    UndoRedo = undoRedo;
    ArViewTimeDataGatherer = arViewTimeDataGatherer;
    AssetReferences = assetReferences;

    // Data controller
    DataController.OnRemoved += OnRemoved;
    DataController.OnRenamed += OnRenamed;

    // View
    View.OnRename += OnRename;
    View.OnSaveClicked += SaveChanges;
    View.OnPublishClicked += OnPublishClicked;
    View.OnSelectGroundClicked += OnSelectGroundClicked;
    // OnCloseEditor returns true to let the tab close and false to keep it open while the
    // unsaved-changes popup is shown.
    View.TabContent.SetCloseCondition(OnCloseEditor);
    View.OnDownloadImageTarget += OnDownloadImageTarget;

    // Markers
    GroundAnchor.Position.OnValueChangedTo += SetGroundPosition;

    // Input
    ActiveArView.OnCreateNewView += EditNewItem;
    ActiveArView.OnEditNewView += EditItem;
    ActiveArView.StartDate.OnValueChanged += OnDateTimeChanged;
    ActiveArView.EndDate.OnValueChanged += OnDateTimeChanged;
    ActiveArView.HasDateRange.OnValueChanged += OnDateTimeChanged;
    ActiveArView.CurrentVisibilitySets.OnCollectionModified += OnVisibilitySetsChanged;
  }

  /// <summary>
  /// Handlers are removed before state is reset, so setting the anchor position to NaN below does
  /// not run SetGroundPosition on a view that is being torn down.
  /// </summary>
  public void Dispose()
  {
    // Data controller
    DataController.OnRemoved -= OnRemoved;
    DataController.OnRenamed -= OnRenamed;

    // View
    View.OnRename -= OnRename;
    View.OnSaveClicked -= SaveChanges;
    View.OnPublishClicked -= OnPublishClicked;
    View.OnSelectGroundClicked -= OnSelectGroundClicked;
    View.TabContent.ClearCloseCondition();
    View.OnDownloadImageTarget -= OnDownloadImageTarget;

    // Markers
    GroundAnchor.Position.OnValueChangedTo -= SetGroundPosition;

    // Input
    ActiveArView.OnCreateNewView -= EditNewItem;
    ActiveArView.OnEditNewView -= EditItem;
    ActiveArView.StartDate.OnValueChanged -= OnDateTimeChanged;
    ActiveArView.EndDate.OnValueChanged -= OnDateTimeChanged;
    ActiveArView.HasDateRange.OnValueChanged -= OnDateTimeChanged;
    ActiveArView.CurrentVisibilitySets.OnCollectionModified -= OnVisibilitySetsChanged;

    // Clear ground position
    GroundAnchor.Position.Value = VbPosition.NaN;

    // Remove from selection
    GroundAnchorSelection.Remove(GroundAnchor);

    // Clear location markers and tracking
    MarkerCoordinator.StopTrackingAndClear();

    VisibilitySetCoordinator.StopTrackingAndClear();

    DraftGUID = null;
    ActiveArView.Value = null;
    ActiveArView.OriginalArView = null;
  }

  /// <summary>
  /// Matching is by guid because the active view is a clone; EditItem copies the stored guid onto
  /// it.
  /// </summary>
  private void OnRemoved(ArView arView)
  {
    if (arView.guid == ActiveArView.Value.guid)
    {
      CloseView();
    }
  }

  private void OnRenamed(ArView arView)
  {
    if (arView.guid == ActiveArView.Value.guid)
    {
      View.SetName(arView.name);
      // Both the working copy and the snapshot take the new name, so an external rename is not
      // treated as one of the user's edits.
      ActiveArView.Value.name = arView.name;
      ActiveArView.OriginalArView.name = arView.name; // Keep name in sync with original
    }
  }

  /// <summary>
  /// When there are unsaved changes this returns false, and the popup's Save or Discard button
  /// closes the editor by destroying the view; Cancel leaves it open.
  /// </summary>
  private bool OnCloseEditor()
  {
    if (ActiveArView.MatchesOriginal())
    {
      CloseView();
      return true;
    }
    else
    {
      var popup = IPopupFactory<IUserInputView>.Create();
      popup.Title = "Unsaved Work";
      popup.AddMultiLineTextField("Your previous changes will be lost if you don't save")
        .Set("Choose 'Save' to save changes and close",
             "Choose 'Discard' to discard changes and close",
             "Choose 'Cancel' to stay");
      popup.AddButton("Save", () => // Save
      {
        SaveChanges();
        CloseView();
      }, false);
      popup.AddButton("Discard", () => // Discard
      {
        CloseView();
      }, false);
      popup.AddCancelButton("Cancel"); // Continue
      return false;
    }
  }

  /// <summary>
  /// Unity destroys the GameObject at the end of the current frame, not immediately.
  /// </summary>
  private void CloseView()
  {
    UnityEngine.Object.Destroy(View.gameObject);
  }

  /// <summary>
  /// If the current view has edits, the popup decides first; passing null tells it to come back
  /// here for a new item.
  /// </summary>
  private void EditNewItem()
  {
    if (!ActiveArView.MatchesOriginal())
    {
      // Save existing if changed before continuing to a new item
      HandleUnsavedChangesNewItem(null);
      return;
    }

    DraftGUID = null;
    ActiveArView.Value = new ArView()
    {
      name = $"XR View {DataController.ArViews.Count + 1}",
      groundPosition = new ArGroundPosition()
    };
    ActiveArView.HasDateRange.Value = false;
    Initialize();
  }

  /// <summary>
  /// Uses an exact, case-sensitive string comparison against every stored view name.
  /// </summary>
  private bool IsNameTaken(string n)
  {
    return DataController.ArViews.Any(av => av.name == n);
  }

  private void EditItem(ArView arView)
  {
    if (!ActiveArView.MatchesOriginal())
    {
      // Save existing if changed before continuing to a new item
      HandleUnsavedChangesNewItem(arView);
      return;
    }

    // Use a copy so changes can be discarded
    var guid = arView.guid;
    // The guid is put back after cloning so the copy keeps the stored view's identity for saving,
    // removal and rename matching.
    arView = arView.Clone();
    arView.guid = guid;

    if (arView.groundPosition == null)
    {
      arView.groundPosition = new ArGroundPosition();
    }

    // With time info cleared, the check below takes the no-date-range branch.
    if (!Features.ARTime.CanWrite)
    {
      // Don't edit  time info/data for this view if user is read-only
      arView.timeInfo = null;
      arView.timeData = null;
    }

    ActiveArView.Value = arView;

    if (arView.timeInfo == null || !arView.timeInfo.DateRange.IsValid)
    {
      ActiveArView.HasDateRange.Value = false;
    }
    else
    {
      var dateRange = arView.timeInfo.DateRange;
      ActiveArView.StartDate.Value = dateRange.StartDateTime;
      ActiveArView.EndDate.Value = dateRange.FinishDateTime;
      ActiveArView.HasDateRange.Value = true;
    }

    if (arView.groundPosition.IsMissingObjectRotations)
    {
      // Set object rotations for older views that are missing them
      UpdateObjectOffsets();
    }

    if (arView.status == ArViewStatus.Draft)
    {
      DraftGUID = arView.guid; // Continue working on draft (overwrite it)
    }
    else
    {
      DraftGUID = null; // Save will create a new draft
      // The new draft is derived from the published view so assign a unique name
      arView.sourceGUID = arView.isLegacy ? null : arView.guid; // Don't try to relate before parent guid's were part of schema
      // The predicate tells AppendOrIncrementVersion which candidate names already exist among the
      // stored views.
      var name = arView.name.AppendOrIncrementVersion(n => DataController.ArViews.Any(av => av.name == n));
      arView.name = name;
    }

    Initialize();
  }

  /// <summary>
  /// A null arView means the user asked for a new item; Save or Discard re-enter EditNewItem or
  /// EditItem, and Cancel drops the request and keeps the current view.
  /// </summary>
  private void HandleUnsavedChangesNewItem(ArView arView)
  {
    var popup = IPopupFactory<IUserInputView>.Create();
    popup.Title = "Unsaved Work";
    popup.AddMultiLineTextField("Your previous changes will be lost if you don't save")
      .Set("Choose 'Save' to save changes and continue",
           "Choose 'Discard' to discard changes and continue",
           "Choose 'Cancel' to stay");
    popup.AddButton("Save", () => // Save
    {
      SaveChanges();
      ActiveArView.OriginalArView = null; // This triggers view to open
      if (arView == null)
      {
        EditNewItem();
      }
      else
      {
        EditItem(arView);
      }
    }, false);
    popup.AddButton("Discard", () => // Discard
    {
      ActiveArView.OriginalArView = null; // This triggers view to open
      if (arView == null)
      {
        EditNewItem();
      }
      else
      {
        EditItem(arView);
      }
    }, false);
    popup.AddCancelButton("Cancel"); // Continue
  }

  /// <summary>
  /// SetOriginalView runs last, so the snapshot already holds the default dates, marker and
  /// visibility data, and offsets computed above; a freshly opened view therefore matches its
  /// original.
  /// </summary>
  private void Initialize()
  {
    LocationMarkerSettings.LabelsAreVisible.Value = true;
    View.SetGroundAnchorError(false);
    View.SetName(ActiveArView.Value.name);
    // An unset DateTime equals default, so missing start or end dates fall back to the project's
    // date range.
    if (ActiveArView.StartDate.Value == default)
    {
      ActiveArView.StartDate.SetValue(ProjectTimeline.ProjectDateRange.Value.StartDateTime);
    }
    if (ActiveArView.EndDate.Value == default)
    {
      ActiveArView.EndDate.SetValue(ProjectTimeline.ProjectDateRange.Value.FinishDateTime);
    }

    ProjectTimeline.ControlsVisibilityToggle.Value = false;

    VisibilitySetCoordinator.SetVisibilitySets(ActiveArView.Value.VisibilitySets);
    // Later marker edits arrive through OnMarkersChanged, which stores the list and recomputes
    // marker offsets.
    MarkerCoordinator.SetAndTrack(ActiveArView.Value.locationMarkers, OnMarkersChanged);
    OnGroundPositionChanged();
    ActiveArView.SetOriginalView();
  }

  /// <summary>
  /// The first save creates the record and later saves reuse DraftGUID. The guid is assigned before
  /// the snapshot so that the snapshot and the stored record both carry it.
  /// </summary>
  private void SaveChanges()
  {
    if (DraftGUID == null)
    {
      DraftGUID = DataController.Create(ActiveArView.Value);
    }
    ActiveArView.Value.guid = DraftGUID;
    ActiveArView.SetOriginalView();
    DataController.Update(DraftGUID, ActiveArView.Value);
    DataController.SetTimeInfo(DraftGUID, ActiveArView.Value.timeInfo);
  }

  /// <summary>
  /// Each real move records one undo step. Applying a step calls OnGroundPositionChanged, which
  /// writes the anchor position and fires this handler again; the equality check then returns early
  /// because the stored position already matches.
  /// </summary>
  private void SetGroundPosition(VbPosition position)
  {
    // Store current offset data for undo
    var view = ActiveArView.Value;
    var oldPosition = view.groundPosition.position;

    // Two invalid positions count as the same, so moving from one invalid value to another records
    // no undo step.
    if (oldPosition == position || (!oldPosition.IsValid && !position.IsValid))
    {
      // No change
      return;
    }

    // The first delegate restores the old position and the second applies the new one. Both return
    // false and change nothing once the active view is no longer the one captured here.
    UndoRedo.Add(
      new UndoRedoDelegates(
        () =>
        {
          if (ActiveArView.Value != view)
          {
            return false; // Stop if user modified outside of undo/redo, or they selected a different item
          }
          ActiveArView.Value.groundPosition.position = oldPosition;
          OnGroundPositionChanged();
          return true;
        },
        () =>
        {
          if (ActiveArView.Value != view)
          {
            return false; // Stop if user modified outside of undo/redo, or they selected a different item
          }
          ActiveArView.Value.groundPosition.position = position;
          OnGroundPositionChanged();
          return true;
        }).Do());
  }

  /// <summary>
  /// Offsets are recomputed before the anchor is updated, so they are based on the new position; an
  /// invalid position turns on the view's ground anchor error.
  /// </summary>
  private void OnGroundPositionChanged()
  {
    UpdateObjectOffsets();
    UpdateMarkerOffsets();

    // Set ground position to anchor
    GroundAnchor.Position.Value = ActiveArView.Value.groundPosition.position;

    // Update UI
    var isValid = ActiveArView.Value.groundPosition.position.IsValid;
    View.SetGroundAnchorError(!isValid);
  }

  /// <summary>
  /// The three lists are parallel: entry i in each belongs to visibility set i. For example, an
  /// anchor at world (10, 0, 5) and a set at (12, 1, 5) give an offset of (2, 1, 0). Rotations are
  /// stored as world rotations, not relative to the anchor.
  /// </summary>
  private void UpdateObjectOffsets()
  {
    ActiveArView.Value.groundPosition.objectIndices.Clear();
    ActiveArView.Value.groundPosition.objectOffsets.Clear();
    ActiveArView.Value.groundPosition.objectRotations.Clear();

    // With no visibility sets, all three lists stay empty.
    if (ActiveArView.Value.VisibilitySets.IsNullOrEmpty())
    {
      return;
    }

    // Set offsets for each visibility set
    var anchorWorldPos = ActiveArView.Value.groundPosition.position.ToWorldPosition();
    foreach (var visibilitySet in ActiveArView.Value.VisibilitySets)
    {
      var transform = visibilitySet.transform;
      var worldPos = transform.Position.ToWorldPosition();
      var worldRot = transform.Rotation.ToWorldRotation(transform.Position.ToUniversePosition());
      ActiveArView.Value.groundPosition.objectIndices.Add(visibilitySet.projectObjectGUID);
      ActiveArView.Value.groundPosition.objectOffsets.Add((worldPos - anchorWorldPos).ToVbVector3());
      ActiveArView.Value.groundPosition.objectRotations.Add(worldRot.value.ToVbQuaternion());
    }
  }

  /// <summary>
  /// Each marker offset is the marker's world position minus the anchor's world position, stored in
  /// the same order as the locationMarkers list.
  /// </summary>
  private void UpdateMarkerOffsets()
  {
    ActiveArView.Value.groundPosition.markerOffsets.Clear();

    if (ActiveArView.Value.locationMarkers.IsNullOrEmpty())
    {
      return;
    }

    // Set offsets for each location marker
    var anchorWorldPos = ActiveArView.Value.groundPosition.position.ToWorldPosition();
    foreach (var marker in ActiveArView.Value.locationMarkers)
    {
      var markerWorldPos = marker.Transform.Position.ToWorldPosition();
      ActiveArView.Value.groundPosition.markerOffsets.Add((markerWorldPos - anchorWorldPos).ToVbVector3());
    }
  }

  private void OnVisibilitySetsChanged()
  {
    // This is here because location markers will be changed before visibility sets on group copy/paste
    // So you would save cached marker offsets before visibility sets
    if (ActiveArView.Value == null)
    {
      return;
    }

    // Unsupported sets are left out of the stored view but stay in CurrentVisibilitySets, where
    // OnPublishClicked reads them to list unsupported assets.
    ActiveArView.Value.VisibilitySets = ActiveArView.CurrentVisibilitySets.Where(x =>
    {
      return !x.IsUnsupported;
    }).ToList();

    // Sets could have order changed. Sync offsets
    UpdateObjectOffsets();
  }

  private void OnMarkersChanged(List<LocationMarker> markers)
  {
    ActiveArView.Value.locationMarkers = markers;
    UpdateMarkerOffsets();
  }

  /// <summary>
  /// Only the working copy changes; the new name reaches storage on the next save or publish.
  /// </summary>
  private void OnRename(string rename)
  {
    if (ActiveArView.Value != null && ActiveArView.Value.name != rename)
    {
      ActiveArView.Value.name = rename;
    }
  }

  private void OnDateTimeChanged()
  {
    // When no range is selected, a default period is passed, which clears the range on the view's
    // time info.
    ArViewTimeInfo.SetDateRange(ActiveArView.Value, ActiveArView.HasDateRange ? new DateTimePeriod(ActiveArView.StartDate.Value, ActiveArView.EndDate.Value) : default);
  }

  private void OnPublishClicked()
  {
    var arView = ActiveArView.Value;
    // Publishing is blocked without a valid ground anchor; the OK button selects the anchor so the
    // user can place it.
    if (!arView.groundPosition.IsValid())
    {
      View.SetGroundAnchorError(true);
      var popup = IPopupFactory<IUserInputView>.Create();
      popup.Title = "Publishing Error";
      popup.AddLabel("You must place a ground anchor before publishing");
      popup.AddButton("OK", () => GroundAnchorSelection.Base.SetContents(GroundAnchor));
      return;
    }

    // The gathered task assignment data is passed on to the publish settings dialog together with
    // the unsupported assets.
    ArViewTimeDataGatherer.GatherData(arView, out var resourceAPIResourceTaskAssignment);
    var unsupportedAssets = ActiveArView.CurrentVisibilitySets.Where(x => x.IsUnsupported)
                                        .Select(x => ProjectObjectManager.FindWithGuid(x.projectObjectGUID))
                                        .ToList();
    PublishSettingsController.Show(unsupportedAssets, resourceAPIResourceTaskAssignment, arView, OnPublishAccepted);
  }

  /// <summary>
  /// Called back by the publish settings controller with the settings the user accepted.
  /// </summary>
  public void OnPublishAccepted(ArPublishSettings publishSettings)
  {
    DoPublish(ActiveArView.Value, publishSettings);
  }

  private void DoPublish(ArView view, ArPublishSettings publishSettings)
  {
    // Publishing replaces the working draft. The draft is deprecated, and a new record is created
    // with Publishing status; the publishing host sets the outcome.
    if (DraftGUID != null)
    {
      DataController.Deprecate(DraftGUID);
    }
    // A new record is created even when a draft existed, so the view gets a new guid. It is then
    // filled, marked as Publishing and handed to the publish controller before the editor closes.
    view.guid = DataController.Create(view);
    DataController.Update(view.guid, view);
    DataController.SetTimeInfo(view.guid, view.timeInfo);
    DataController.SetStatus(view.guid, ArViewStatus.Publishing);
    PublishController.StartPublish(publishSettings, view);
    CloseView();
  }

  private void OnSelectGroundClicked()
  {
    // Selecting the ground anchor happens in the first callback passed to TryCancelTool; the
    // second callback is empty.
    PointerTools.TryCancelTool(
    () =>
    {
      GroundAnchorSelection.Base.SetContents(GroundAnchor);
      return null;
    }, () => { });
  }

  private void OnDownloadImageTarget()
  {
    string fileName = FileBrowser.ShowSaveDialog("Save Image Target", "", "LorsaniaImageTarget", "png");
    // An empty or null file name writes nothing, and if the chosen file already exists it is left
    // untouched.
    if (!string.IsNullOrEmpty(fileName))
    {
      // Check if the file already exists
      if (System.IO.File.Exists(fileName)) { return; }

      // Encode the current image to PNG
      byte[] bytes = AssetReferences.UniversalImageTarget.EncodeToPNG();
      // Write bytes to disk
      System.IO.File.WriteAllBytes(fileName, bytes);
    }
  }
}
