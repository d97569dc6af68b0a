/*
 * Builds the inspector panel for one programme task's BIM-link visualisation style and runs an
 * edit session on it. ProvideData loads the stored set data, clones it into a working copy, picks
 * the panel type from the style and wires field handlers. Each field change or view-item move goes
 * through UpdatePayload or UpdateEffectVector, which write the working copy and push a clone as an
 * override so the timeline redraws. StartEditing saves preferences, gizmo mode and selection, and
 * StopEditing restores them and drops the override; Apply and Paste commit through the controller
 * before stopping. While editing, other selection changes are blocked, and switching task or
 * closing the tab with unsaved changes asks the user to save, discard or cancel.
 */
using System;
using System.Collections.Generic;
using Deets;
using VALVIDEX;
using VALVIDEX.Controller;
using VALVIDEX.Placement;
using RuntimeGizmos;
using TimeZoneConverter;
using UnityEngine;
using UnityEngine.Events;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

[Serializable]
public class BimLinksVisualisationStyleDataProvider : IInspectorDataProvider, IDisposable
{
    public readonly IInspectorView InspectorView;
    public readonly IBimLinkVisualisations BimLinkVisualisations;
    public readonly IBimLinkVisualisationController BimLinkVisualisationController;
    public readonly ISelection Selection;
    public readonly IActiveTask ActiveTask;
    public readonly IBimLinkVisualisationViewItem ViewItem;
    public readonly ITaskVisibility TaskVisibility;

    public readonly IProgrammeDataEventController ProgrammeDataEventController;
    public readonly IProjectObjectManager ProjectObjectManager;
    public readonly ITransformableController TransformableController;
    public readonly ITransformGizmoMode TransformGizmoMode;
    public readonly IProjectTimeline ProjectTimeline;
    public readonly IBimCvsPrefs BimCvsPrefs;


    /// <summary>
    /// Last inspector data given to ProvideData; Refresh replays ProvideData on it and does nothing
    /// while it is null.
    /// </summary>
    private InspectorData _data;
    /// <summary>
    /// Task shown in the panel, taken from the inspector targets, or the editing task while the
    /// conflict dialog is open.
    /// </summary>
    private ProgrammeTask _currentProviderTask;
    /// <summary>
    /// Active task captured by StartEditing and cleared by StopEditing.
    /// </summary>
    private ProgrammeTask _currentEditingTask;
    /// <summary>
    /// Static, so one copied style is shared by every instance of this provider and stays available
    /// when the shown task changes.
    /// </summary>
    private static BimLinkVisualisationSetData DataCopy;

    /// <summary>
    /// Stored data for the shown task; the working copy below is what fields and gizmos change.
    /// </summary>
    private BimLinkVisualisationSetData _currentData;
    /// <summary>
    /// Kept across ProvideData while editing so a Refresh does not drop unsaved edits; set to null
    /// by StopEditing.
    /// </summary>
    private BimLinkVisualisationSetData _editingData;
    public DropdownFieldData DropdownData;
    public Feature Feature => Features.BIMStyles;

    /// <summary>
    /// Panel data before and after the last Refresh; both are passed to UpdatePanelData.
    /// </summary>
    private BimLinksVisualisationStyleData _previousData;
    private BimLinksVisualisationStyleData _newData;

    /// <summary>
    /// Gizmo type and pivot saved by StartEditing and put back by StopEditing.
    /// </summary>
    private TransformType _previousType;
    private TransformPivot _previousPivot;
    /// <summary>
    /// Centre of the combined world bounds of the task's linked instances, or zero when none are
    /// found; move and grow offsets are measured from it.
    /// </summary>
    private VbVector3d _defaultPosition;
    private const string VectorFormatString = "F3";

    /// <summary>
    /// A user without write access on the feature never counts as editing, even if the preference
    /// is set.
    /// </summary>
    private bool IsEditing => Feature.CanWrite && BimCvsPrefs.IsEditing.Value;

    /// <summary>
    /// False whenever either copy is null, for example right after StopEditing.
    /// </summary>
    public bool HasChanges => _currentData != null && _editingData != null && !_currentData.Equals(_editingData);

    /// <summary>
    /// Preference values saved by StartEditing so StopEditing can put them back.
    /// </summary>
    private bool _timelineControlsVisibility;
    private bool _bimVisualisationPref;
    /// <summary>
    /// Set when timeline controls are toggled during an edit, so StopEditing leaves the user's
    /// choice in place.
    /// </summary>
    private bool _ignoreTimelineControlRestore;
    /// <summary>
    /// True while a deferred show or hide of the view item is pending, so that the provider's own
    /// selection change gets past BlockSelectionChange.
    /// </summary>
    private bool _settingViewItem;
    /// <summary>
    /// Keeps ProvideData on the editing task while the save, discard or cancel dialog is open.
    /// </summary>
    private bool _showingConflictDialog;

    /// <summary>
    /// Selection saved by StartEditing and put back after editing ends.
    /// </summary>
    private readonly EventfulHashSet<ISelectable> _previousSelection = new EventfulHashSet<ISelectable>();

    /// <summary>
    /// These actions are rebuilt with WithAction on each panel setup; a null action leaves the
    /// button with nothing to run.
    /// </summary>
    private NamedAction _edit = new NamedAction("Edit" );
    private NamedAction _cancel = new NamedAction("Cancel" );
    private NamedAction _apply = new NamedAction("Apply" );
    private NamedAction _copy = new NamedAction("Copy" );

    private NamedAction _paste = new NamedAction("Paste" );

    private NamedAction _vectorDefault = new NamedAction("Default");
    private NamedAction _vectorCopy = new NamedAction("Copy");
    private NamedAction _vectorPaste = new NamedAction("Paste");

    public BimLinksVisualisationStyleDataProvider(IInspectorView inspectorView, IBimLinkVisualisations bimLinkVisualisations, IBimLinkVisualisationController bimLinkVisualisationController,
        ISelection selection, IActiveTask activeTask, IBimLinkVisualisationViewItem viewItem, ITaskVisibility taskVisibility,
        IProgrammeDataEventController programmeDataEventController, IProjectObjectManager projectObjectManager, ITransformableController transformableController,
        ITransformGizmoMode transformGizmoMode, IProjectTimeline projectTimeline, IBimCvsPrefs bimCvsPrefs)
    {
        InspectorView = inspectorView;
        BimLinkVisualisations = bimLinkVisualisations;
        BimLinkVisualisationController = bimLinkVisualisationController;
        Selection = selection;
        ActiveTask = activeTask;
        ViewItem = viewItem;
        TaskVisibility = taskVisibility;
        ProgrammeDataEventController = programmeDataEventController;
        ProjectObjectManager = projectObjectManager;
        TransformableController = transformableController;
        TransformGizmoMode = transformGizmoMode;
        ProjectTimeline = projectTimeline;
        BimCvsPrefs = bimCvsPrefs;

        // Closing the tab first asks ShowCloseCondition, which can hold the tab open to prompt
        // about unsaved changes.
        InspectorView.TabContent.SetCloseCondition(ShowCloseCondition);

        // The selected index is cast straight to BimLinkVisualisationStyle elsewhere, so the name
        // order must match the enum values.
        DropdownData = new DropdownFieldData(0, EnumNames<BimLinkVisualisationStyle>.Names);
        Selection.OnCollectionChangeBlocked += BlockSelectionChange;
        ActiveTask.OnValueChanged += OnTaskChanged;

        ProgrammeDataEventController.OnTaskAssignManualBimLinks += OnTaskStateChanged;
        ProgrammeDataEventController.OnTaskAssignSearchSetBimLinks += OnTaskStateChanged;
        ProgrammeDataEventController.OnProgrammeTaskRemoved += OnTaskStateChanged;
        ProgrammeDataEventController.OnProgrammeRemoved += OnProgrammeRemoved;
        ProjectTimeline.CurrentDateTime.OnValueChangedTo += OnCurrentDateTimeChanged;
        ProjectTimeline.ControlsVisibility.OnValueChanged += OnControlsVisibilityChanged;
        BimLinkVisualisations.OnValueChanged += OnBimLinkVisualisationsChanged;
    }

    public void Dispose()
    {
        // The dropdown handler is attached in ProvideData rather than the constructor, but it is
        // detached here with the rest.
        DropdownData.SelectedIndex.OnValueChanged -= OnSelectedIndexChanged;
        Selection.OnCollectionChangeBlocked -= BlockSelectionChange;
        ActiveTask.OnValueChanged -= OnTaskChanged;
        ProgrammeDataEventController.OnTaskAssignManualBimLinks -= OnTaskStateChanged;
        ProgrammeDataEventController.OnTaskAssignSearchSetBimLinks -= OnTaskStateChanged;
        ProgrammeDataEventController.OnProgrammeTaskRemoved -= OnTaskStateChanged;
        ProgrammeDataEventController.OnProgrammeRemoved -= OnProgrammeRemoved;
        ProjectTimeline.CurrentDateTime.OnValueChangedTo -= OnCurrentDateTimeChanged;
        ProjectTimeline.ControlsVisibility.OnValueChanged -= OnControlsVisibilityChanged;
        BimLinkVisualisations.OnValueChanged -= OnBimLinkVisualisationsChanged;

        // Only the editing flag is reset; the preferences, gizmo mode and selection that
        // StopEditing restores stay as they are.
        BimCvsPrefs.IsEditing.Value = false;
    }

    private void OnControlsVisibilityChanged()
    {
        // StartEditing sets the toggle before it sets the editing flag, so its own change does not
        // count here; only later changes do.
        if (IsEditing)
        {
            _ignoreTimelineControlRestore = true;
        }
    }

    private void OnTaskStateChanged(ProgrammeTask task)
    {
        // Editing ends only when the task being edited has lost all its BIM links; events for
        // other tasks are ignored.
        if (_currentEditingTask == task && IsEditing && !task.HasBimLinks)
        {
            StopEditing();
        }
    }

    private void OnProgrammeRemoved(Programme a, bool __)
    {
        if (IsEditing)
            StopEditing();
    }

    private void BlockSelectionChange(ref bool block)
    {
        // OR keeps a block already requested by another handler.
        block |= !_settingViewItem && IsEditing;
    }

    private void OnTaskChanged()
    {
        // A Cancel in the dialog sets the active task back to the editing task, which raises this
        // handler again and returns here.
        if (!IsEditing || _currentEditingTask == ActiveTask.Value)
        {
            return;
        }

        // With no unsaved changes, switching task just ends the edit without asking.
        if (!HasChanges)
        {
            StopEditing();
            return;
        }

        // The panel stays on the editing task until the user picks a button.
        _showingConflictDialog = true;
        ShowPopup(() =>
            {
                _showingConflictDialog = false;
                Apply();
            }, () =>
            {
                _showingConflictDialog = false;
                StopEditing();
            }, () =>
            {
                _showingConflictDialog = false;
                ActiveTask.SetValue(_currentEditingTask);
            });
    }

    private bool ShowCloseCondition()
    {
        // Returning true lets the tab close; returning false keeps it open while the popup
        // decides.
        if (!IsEditing || !HasChanges)
        {
            return true;
        }
        
        ShowPopup(Apply, StopEditing, () => {});
        return false;
    }

    private void ShowPopup(Action onApply, Action onDiscard, Action onCancel)
    {
        var popup = IPopupFactory<IUserInputView>.Create();
        // Cancel also hides the popup through this appended handler.
        onCancel += () => { popup.Hide(); };
        popup.Title = "You have unsaved Visualisation changes. Do you want to save them?";
        popup.AddMultiLineTextField("Your previous changes will be lost if you don't save").Set("Choose 'Save' to save changes", "Choose 'Discard' to discard", "Choose 'Cancel' to stay");
        popup.AddButton("Save", onApply);
        popup.AddButton("Discard", onDiscard);
        popup.AddButton("Cancel", onCancel);
    }

    private void OnSelectedIndexChanged()
    {
        // The working copy takes the new style first so that ProvideData, run by Refresh, picks
        // the matching panel type.
        _editingData.Style = (BimLinkVisualisationStyle)DropdownData.SelectedIndex.Value;
        Refresh();
        UpdatePayload();

        // A new animated style reads the effect vector again from the view item's current
        // transform.
        if (_newData is AnimatedStyleData)
        {
            UpdateEffectVector();
            UpdateStyleDataVector();
        }
    }

    private void OnBimLinkVisualisationsChanged(BimLinkVisualisationSetData changed)
    {
        // Outside changes refresh the panel only when not editing and only for the shown task, so
        // they never replace unsaved edits.
        if (!IsEditing && _currentProviderTask != null && _currentData != null
         && changed.ProgrammeId == _currentData.ProgrammeId && changed.TaskId == _currentData.TaskId)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        if (_data == null)
        {
            return;
        }
        // The old panel data is kept before ProvideData replaces it, so UpdatePanelData gets both.
        _previousData = _newData;
        ProvideData(_data);
        InspectorView.UpdatePanelData(_previousData, _newData);
    }

    public void ProvideData(InspectorData data)
    {
        _data = data;
        _currentProviderTask = null;
        _currentData = null;
        // Detached before SetValue below so that seeding the dropdown does not run
        // OnSelectedIndexChanged, and so the handler is not attached twice.
        DropdownData.SelectedIndex.OnValueChanged -= OnSelectedIndexChanged;

        if (_showingConflictDialog)
        {
            _currentProviderTask = _currentEditingTask;
        }
        else
        {
            data.Targets.TryGetOnlyOneOfType(out _currentProviderTask);
        }
        if (_currentProviderTask != null && _currentProviderTask.HasBimLinks)
        {
            // Looks up the stored data by the current programme's id and the task's id.
            _currentData = BimLinkVisualisations.Get(ProgrammeDataEventController.CurrentProgramme.UniqueId, _currentProviderTask.UniqueId);
            
            // While editing, the existing working copy is kept; otherwise a fresh clone replaces
            // it.
            if (!IsEditing)
            {
                _editingData = _currentData.Clone();
            }

            DropdownData.SelectedIndex.SetValue((int)_editingData.Style);
            DropdownData.SelectedIndex.OnValueChanged += OnSelectedIndexChanged;

            // Each style has its own panel data type; any style not listed gets the None panel.
            switch (_editingData.Style)
            {
                case BimLinkVisualisationStyle.Move:
                    _newData = data.GetOrCreate<MoveStyleData>();
                    break;
                case BimLinkVisualisationStyle.Grow:
                    _newData = data.GetOrCreate<GrowStyleData>();
                    break;
                case BimLinkVisualisationStyle.Swipe:
                    _newData = data.GetOrCreate<SwipeStyleData>();
                    break;
                default:
                    _newData = data.GetOrCreate<NoneStyleData>();
                    break;
            }
            // Read-only marks are cleared first; AddReadonly adds them back only when not editing.
            ReadonlyFieldOverrides.RemoveOverride(_newData);
            CalculateDefaultPosition();
            SetViewItem();
            
            InitializeCommonStyleData(_newData);

            if (_newData is NoneStyleData noneData)
            {
                // Each handler is detached around SetValue so seeding a field does not write back
                // through UpdatePayload.
                noneData.Colour.OnValueChanged -= UpdatePayload;
                // The None panel shows a single colour, taken from the start colour.
                noneData.Colour.SetValue(_editingData.StartColor.ToColor32());
                noneData.Colour.OnValueChanged += UpdatePayload;
                AddReadonly(nameof(NoneStyleData.Colour));
            }
            else if (_newData is AnimatedStyleData animatedData)
            {
                // The copy buffer is read before the vector copy and paste buttons are built.
                Clipboard<TransformCopyData>.ReadCopyBuffer();
                SetupAnimationEvents(animatedData);
                SetupVectorField(animatedData);
            }
        }
        else if (_newData != null)
        {
            _newData = null;
            _previousData = null;
        }
    }

    private void InitializeCommonStyleData(BimLinksVisualisationStyleData styleData)
    {
        styleData.StyleType = DropdownData;
        styleData.Dither.Value.Value.OnValueChanged -= UpdatePayload;
        styleData.Dither.Value.Value.SetValue(_editingData.Dither);
        styleData.Dither.Value.Value.OnValueChanged += UpdatePayload;

        styleData.ColourEffectToggle.Value.Value.OnValueChanged -= UpdatePayload;
        // The toggle is on for Tint and off for Solid.
        styleData.ColourEffectToggle.Value.Value.SetValue(_editingData.ColorMode == BimLinkVisualisationColorMode.Tint);
        styleData.ColourEffectToggle.Value.Value.OnValueChanged += UpdatePayload;

        // Edit runs only outside editing, Cancel and Apply only inside it, Copy always, and Paste
        // only while editing after a Copy.
        _edit = _edit.WithAction(IsEditing ? (UnityAction)null : StartEditing);
        _cancel = _cancel.WithAction(IsEditing ? StopEditing : null);
        _apply = _apply.WithAction( IsEditing ?  Apply : null);

        _copy = _copy.WithAction(CopyPayload);
        _paste = _paste.WithAction(IsEditing && DataCopy != null ? PastePayload : null);
        
        FeatureEnforcer.Enforce(Feature, ref _edit);
        FeatureEnforcer.Enforce(Feature, ref _copy);

        // These fields become read-only unless editing, since AddReadonly does nothing while
        // editing.
        AddReadonly(nameof(BimLinksVisualisationStyleData.StyleType),nameof(BimLinksVisualisationStyleData.Dither),nameof(BimLinksVisualisationStyleData.ColourEffectToggle));
        styleData.Actions.SetContents(new[] { _edit, _cancel, _apply, _copy, _paste }, true);
    }

    private void SetupAnimationEvents(AnimatedStyleData data)
    {
        data.Preview.Value.Value.OnValueChangedTo -= SetPreview;
        data.Preview.Value.Value.OnValueChangedTo += SetPreview;
        // Seeds the preview slider from the timeline's current time.
        OnCurrentDateTimeChanged(ProjectTimeline.CurrentDateTime.Value);

        data.TaskDuration.Value.Value.OnValueChanged -= UpdatePayload;
        // Duration is stored as a fraction and shown as a percentage: 0.25 shows as 25.
        data.TaskDuration.Value.Value.SetValue(_editingData.TaskDuration * 100);
        data.TaskDuration.Value.Value.OnValueChanged += UpdatePayload;

        data.StartColour.OnValueChanged -= UpdatePayload;
        data.StartColour.SetValue(_editingData.StartColor.ToColor32());
        data.StartColour.OnValueChanged += UpdatePayload;

        data.EndColour.OnValueChanged -= UpdatePayload;
        data.EndColour.SetValue(_editingData.EndColor.ToColor32());
        data.EndColour.OnValueChanged += UpdatePayload;

        AddReadonly(nameof(AnimatedStyleData.TaskDuration), nameof(AnimatedStyleData.StartColour), nameof(AnimatedStyleData.EndColour));
    }
    
    /// <summary>
    /// Reads every field back into the working copy and pushes a clone as an override, so later
    /// edits do not change the override; raising the timeline time again makes the scene use it.
    /// </summary>
    private void UpdatePayload()
    {
        _editingData.Style = (BimLinkVisualisationStyle)DropdownData.SelectedIndex.Value;
        _editingData.Dither = _newData.Dither.Value.Value.Value.Value;
        _editingData.ColorMode = _newData.ColourEffectToggle.Value.Value.Value.Value ? BimLinkVisualisationColorMode.Tint : BimLinkVisualisationColorMode.Solid;

        if (_newData is NoneStyleData noneData)
        {
            _editingData.StartColor = noneData.Colour.Value.Value.ToVBColor32();
            // The None style's single colour is written to both start and end.
            _editingData.EndColor = noneData.Colour.Value.Value.ToVBColor32();
        }
        else if (_newData is AnimatedStyleData animatedData)
        {
            // Percentage back to a fraction: 40 becomes 0.4.
            _editingData.TaskDuration = animatedData.TaskDuration.Value.Value.Value.Value / 100f;
            _editingData.StartColor = animatedData.StartColour.Value.Value.ToVBColor32();
            _editingData.EndColor = animatedData.EndColour.Value.Value.ToVBColor32();
        }
        
        BimLinkVisualisations.Override(_editingData.Clone());
        ProjectTimeline.CurrentDateTime.InvokeOnValueChanged();
    }
    
    /// <summary>
    /// Does nothing while editing, so fields stay writable.
    /// </summary>
    private void AddReadonly(params string[] names)
    {
        if (!IsEditing)
        {
            var overrides = new ReadonlyFieldOverrides(_newData);
            foreach (var name in names)
            {
                overrides.AddReadonlyIfNew(name);
            }
        }
    }

    private void OnCurrentDateTimeChanged(DateTime dateTime)
    {
        if (_currentProviderTask != null && _newData is AnimatedStyleData animatedData)
        {
            // Example: a task running from day 0 to day 10, viewed at day 2.5, gives 0.25 × 100 =
            // 25; times before the start or after the finish clamp to 0 or 100.
            var normalised = Mathf.Clamp((float)DateTimePeriod.InverseLerp(_currentProviderTask.StartDateTime, _currentProviderTask.FinishDateTime, dateTime) * 100, 0, 100);
            animatedData.Preview.Value.Value.SetValue(normalised);
        }
    }

    /// <summary>
    /// Reverse of OnCurrentDateTimeChanged: a preview of 50 moves the timeline to the task's
    /// midpoint.
    /// </summary>
    private void SetPreview(MixedValue<float> value)
    {
        if (_currentProviderTask == null)
        {
            return;
        }
        
        var dateTime = DateTimePeriod.Lerp(_currentProviderTask.StartDateTime, _currentProviderTask.FinishDateTime, value.Value / 100f);
        ProjectTimeline.CurrentDateTime.SetValue(dateTime);
    }

    /// <summary>
    /// Commits a clone through the controller; StopEditing then drops the override.
    /// </summary>
    private void Apply()
    {
        BimLinkVisualisationController.Set(_editingData.Clone());
        StopEditing();
    }

    private void CopyPayload()
    {
        // Refresh rebuilds the buttons so Paste can become available.
        DataCopy = _editingData.Clone();
        Refresh();
    }

    /// <summary>
    /// Keeps the copied style but points it at the edited task and the current programme, commits
    /// it at once and ends the edit.
    /// </summary>
    private void PastePayload()
    {
        var pastePayload = DataCopy.Clone();
        pastePayload.TaskId = _editingData.TaskId;
        pastePayload.ProgrammeId = ProgrammeDataEventController.CurrentProgramme.UniqueId;
        BimLinkVisualisationController.Set(pastePayload);
        StopEditing();
    }

    /// <summary>
    /// Every axis callback updates the shared captured vector, so the other two axes keep their
    /// latest values: from (1,2,3), setting X to 5 gives (5,2,3) and then Y to 7 gives (5,7,3).
    /// </summary>
    private VectorFieldData CreateVectorFieldData(VbVector3d initial, Action<VbVector3d> onUpdate, int unitsDecimalPlaces = -1)
    {
        var data = new VectorFieldData();
        var current = initial;
        data.SetValues(new NamedNumber("X", initial.x, newX =>
        {
            current.x = newX;
            onUpdate(current);
        }, VectorFormatString, unitsDecimalPlaces),
        new NamedNumber("Y", initial.y, newY =>
        {
            current.y = newY;
            onUpdate(current);
        }, VectorFormatString, unitsDecimalPlaces),
        new NamedNumber("Z", initial.z, newZ =>
        {
            current.z = newZ;
            onUpdate(current);
        }, VectorFormatString, unitsDecimalPlaces));

        // Fields can be changed only while editing.
        data.DataIsInteractable.ForceSetValue(IsEditing);
        data.GridVisualOverride.Value = IsEditing;

        return data;
    }

    private VbVector3d GetPositionOffset()
    {
        // Position is an offset from the default position; rotation is the item's absolute Euler
        // angles.
        return ViewItem.transform.position.ToVbVector3d() - _defaultPosition;
    }
    
    private VbVector3d GetRotationOffset()
    {
        return ViewItem.transform.rotation.eulerAngles.ToVbVector3d();
    }

    private void SetupVectorField(AnimatedStyleData animatedData)
    {
        SetupVectorCopyPaste(animatedData);
        UpdateStyleDataVector();
    }

    private void SetupVectorCopyPaste(AnimatedStyleData animatedData)
    {
        var tc = TransformCopyData.GetData(CoordinateSpaces.Grid);
        var hasPositionCopy = tc.Position.HasValue;
        var hasRotationCopy = tc.Rotation.HasValue;

        // Default puts the item back at the default position with a zero offset, or to a zero
        // rotation for swipe.
        _vectorDefault = _vectorDefault.WithAction(IsEditing ? (animatedData.IsPosVector ? () => SetViewItemPosition(VbVector3d.Zero) : () => SetViewItemRotation(Vector3.zero)) : null);
        FeatureEnforcer.Enforce(Feature, ref _vectorDefault);
        _vectorCopy = _vectorCopy.WithAction(IsEditing ? (animatedData.IsPosVector ? (UnityAction)CopyPos : CopyRot) : null);
        // Paste needs editing and a copied value of the kind this style uses: position for move
        // and grow, rotation otherwise.
        _vectorPaste = _vectorPaste.WithAction((IsEditing && animatedData.IsPosVector && hasPositionCopy) ? (UnityAction)PastePos : (IsEditing && !animatedData.IsPosVector && hasRotationCopy) ? (UnityAction)PasteRot : null);

        animatedData.VectorFieldActions.SetContents(new[] { _vectorDefault, _vectorCopy, _vectorPaste }, true);
    }
    private void UpdateStyleDataVector()
    {
        // Move shows its offset as stored, grow stores a world position and shows it minus the
        // default, and swipe shows Euler angles. Grow example: default (10,0,5) and stored
        // (12,0,5) show as (2,0,0), and editing the field adds the default back.
        var toCalculate = _editingData.EffectVector;
        switch (_newData)
        {
            case MoveStyleData moveData:
                moveData.OffsetVector.Value = CreateVectorFieldData(toCalculate, offset => SetViewItemPosition(offset), 5);
                AddReadonly(nameof(MoveStyleData.OffsetVector));
                break;
            case GrowStyleData growData:
                toCalculate -= _defaultPosition;
                growData.OriginVector.Value = CreateVectorFieldData(toCalculate, offset => SetViewItemPosition(offset), 5);
                AddReadonly(nameof(GrowStyleData.OriginVector));
                break;
            case SwipeStyleData swipeData:
                swipeData.DirectionVector.Value = CreateVectorFieldData(toCalculate, euler => SetViewItemRotation(euler.ToVector3()));
                AddReadonly(nameof(SwipeStyleData.DirectionVector));
                break;
        }
    }

    private void SetInitialViewItemTransform()
    {
        // Places the view item to match the stored effect before the user starts moving it.
        var position = _defaultPosition;
        var rotation = Quaternion.identity;
        var effectVector = _editingData.EffectVector;

        if (_newData is MoveStyleData)
        {
            position = _defaultPosition + effectVector;
        }
        else if (_newData is GrowStyleData)
        {
            // A zero grow vector is treated as unset and uses the default position.
            position = effectVector == VbVector3d.Zero ? _defaultPosition : effectVector;
        }
        else if (_newData is SwipeStyleData)
        {
            rotation = Quaternion.Euler(effectVector.ToVector3());
        }
        
        ViewItem.transform.SetPositionAndRotation(position.ToVector3(), rotation);
    }

    private void SetViewItemPosition(VbVector3d offset)
    {
        // The offset is added to the default position, and the effect vector is then read back
        // from the item.
        ViewItem.transform.position = (_defaultPosition + offset).ToVector3();
        UpdateEffectVector();
    }

    private void SetViewItemRotation(Vector3 euler)
    {
        ViewItem.transform.rotation = Quaternion.Euler(euler);
        UpdateEffectVector();
    }
    /// <summary>
    /// Joins the world bounds of every linked instance that can be found; BIM links whose model or
    /// instance bounds cannot be found are skipped.
    /// </summary>
    private void CalculateDefaultPosition()
    {
        var bounds = new Bounds();
        var setFirst = false;

        for (var i = 0; i < _currentProviderTask.BimLinks.Count; i++)
        {
            var model = _currentProviderTask.BimLinks[i].ManagedModelName;
            if (ProjectObjectManager.TryFindProjectObject(model, out var po))
            {
                var instanceIndices = _currentProviderTask.BimLinks[i].GetLinkedInstances(po);
                if (instanceIndices.Count != 0 && po.ModelLinker.TryGetInstanceBounds(instanceIndices, out var iBounds))
                {
                    // Instance bounds come in the model's local space and are turned into world
                    // space here.
                    iBounds = po.transform.TransformBounds(iBounds);
                    // The first bounds replace the empty Bounds instead of joining it, so the
                    // origin is not pulled in. Example: instances spanning x 0 to 4 and x 10 to 12
                    // give a centre x of 6.
                    if (!setFirst)
                    {
                        bounds = iBounds;
                        setFirst = true;
                    }
                    else
                    {
                        bounds.Encapsulate(iBounds);
                    }
                }
            }
        }
        _defaultPosition = setFirst ? bounds.center.ToVbVector3d() : VbVector3d.Zero;
    }

    private bool TryShowItem()
    {
        // An item that is already active is left alone and false is returned.
        if (ViewItem.transform.gameObject.activeSelf)
        {
            return false;
        }
        // Showing and selecting are deferred; the flag lets that selection through the editing
        // block until the deferred call has run.
        _settingViewItem = true;
        DelayCall.AddUnique(() =>
        {
            ViewItem.Show();
            Selection.SetContents(ViewItem);
            _settingViewItem = false;
        });

        return true;
    }

    private void HideItem()
    {
        _settingViewItem = true;
        DelayCall.AddUnique(() =>
        {
            ViewItem.Hide();
            Selection.Remove(ViewItem);
            _settingViewItem = false;
        });
    }

    private void SetViewItem()
    {
        // The view item is shown only for animated styles while editing; otherwise it is hidden.
        if (IsEditing && _newData is AnimatedStyleData animatedData)
        {
            TryShowItem();

            ViewItem.SetStyle(animatedData, _defaultPosition.ToVector3());
            // Swipe uses the rotation gizmo; move and grow use the position gizmo.
            TransformGizmoMode.Type.Value = animatedData is SwipeStyleData ? TransformType.Rotation : TransformType.Position;
            // The item starts at the default position; StartEditing then calls
            // SetInitialViewItemTransform after Refresh to apply the stored effect.
            ViewItem.transform.position = _defaultPosition.ToVector3();
            TransformGizmoMode.Pivot.ForceSetValue(TransformPivot.Pivot);
        }
        else
        {
            HideItem();
        }
    }
    /// <summary>
    /// Put back in a deferred call, after the editing flag has been cleared, so the selection block
    /// no longer applies.
    /// </summary>
    private void RestoreSelection()
    {
        DelayCall.AddUnique(() =>
        {
            Selection.SetContents(_previousSelection);
            _previousSelection.Clear();
        });
    }

    /// <summary>
    /// Saves each preference before overwriting it, and clears the ignore flag after its own toggle
    /// change.
    /// </summary>
    private void StartEditing()
    {
        _bimVisualisationPref = BimCvsPrefs.EnableVisualisation.Value;
        BimCvsPrefs.EnableVisualisation.Value = true;
        BimCvsPrefs.ToggleInteractable.Value = false;
        _timelineControlsVisibility = ProjectTimeline.ControlsVisibilityToggle.Value;
        ProjectTimeline.ControlsVisibilityToggle.Value = true;
        _ignoreTimelineControlRestore = false;

        _previousType = TransformGizmoMode.Type.Value;
        _previousPivot = TransformGizmoMode.Pivot.Value;
        TransformableController.OnSelectedTransformChanged += OnSelectedTransformChanged;
        TransformableUtils.OnTransformed += OnTransformed;
        // The selection is saved and cleared before the editing flag is set, so the block does not
        // stop the clear.
        _previousSelection.SetContents(Selection);
        Selection.Clear();

        BimCvsPrefs.IsEditing.Value = true;
        _currentEditingTask = ActiveTask.Value;
        // The override is pushed before the time is forced to the task start, so the timeline
        // shows the edit from its first frame.
        BimLinkVisualisations.Override(_editingData.Clone());
        ProjectTimeline.CurrentDateTime.ForceSetValue(_currentEditingTask.StartDateTime);

        // Refresh rebuilds the panel in editing mode, with writable fields and the view item
        // shown.
        Refresh();
        SetInitialViewItemTransform();
    }

    private void StopEditing()
    {
        BimCvsPrefs.EnableVisualisation.Value = _bimVisualisationPref;
        BimCvsPrefs.ToggleInteractable.Value = true;
        if (!_ignoreTimelineControlRestore)
        {
            ProjectTimeline.ControlsVisibilityToggle.Value = _timelineControlsVisibility;
        }
        // Drops the task's override so the stored data is shown again.
        BimLinkVisualisations.Restore(_currentEditingTask.UniqueId);
        ProjectTimeline.CurrentDateTime.InvokeOnValueChanged();
        // Cleared so the next ProvideData, now outside editing, clones fresh stored data.
        _editingData = null;

        TransformGizmoMode.Type.Value = _previousType;
        TransformGizmoMode.Pivot.Value = _previousPivot;
        _previousType = default;
        _previousPivot = default;

        TransformableController.OnSelectedTransformChanged -= OnSelectedTransformChanged;
        TransformableUtils.OnTransformed -= OnTransformed;
        
        // Cleared before Refresh so the panel is rebuilt read-only and the view item is hidden.
        BimCvsPrefs.IsEditing.Value = false;
        _currentEditingTask = null;
        
        RestoreSelection();
        Refresh();
    }

    private void OnSelectedTransformChanged(IReadOnlyCollection<Transform> collection)
    {
        // Any transform other than the view item stops the update; an empty collection still runs
        // it.
        foreach (var t in collection)
        {
            if (t != ViewItem.transform)
            {
                return;
            }
        }
        OnViewItemTransformChanged();
    }

    private void OnTransformed(ITransformableObject transformed)
    {
        if (transformed != ViewItem)
        {
            return;
        }
        OnViewItemTransformChanged();
    }

    private void OnViewItemTransformChanged()
    {
        UpdateEffectVector();
        UpdateStyleDataVector();
    }

    /// <summary>
    /// Writes the world effect vector and one local copy for each found model, keyed by its
    /// extensionless, versionless name. Move uses InverseTransformVector, which ignores the model's
    /// position; grow uses InverseTransformPoint; swipe adds the inverse of the model's rotation.
    /// Models that are not found keep their old entry. Returns false for the None style.
    /// </summary>
    private bool ReadEffectVector()
    {
        VbVector3d effectVector;

        if (_newData is MoveStyleData)
        {
            effectVector = ViewItem.transform.position.ToVbVector3d() - _defaultPosition;
        }
        else if (_newData is GrowStyleData)
        {
            effectVector = ViewItem.transform.position.ToVbVector3d();
        }
        else if (_newData is SwipeStyleData)
        {
            effectVector = ViewItem.transform.rotation.eulerAngles.ToVbVector3d();
        }
        else
        {
            return false;
        }

        _editingData.EffectVector = effectVector;
        
        for (var i = 0; i < _currentEditingTask.BimLinks.Count; i++)
        {
            var model = _currentEditingTask.BimLinks[i].ManagedModelName;
            if (ProjectObjectManager.TryFindProjectObject(model, out var po))
            {
                var t = po.transform;
                var handle = model.ExtensionlessVersionless;
                var vector3 = effectVector.ToVector3();
                switch (_newData)
                {
                    case MoveStyleData _:
                        _editingData.BimToEffectVector[handle] = t.InverseTransformVector(vector3).ToVbVector3d();
                        break;
                    case GrowStyleData _:
                        _editingData.BimToEffectVector[handle] = t.InverseTransformPoint(vector3).ToVbVector3d();
                        break;
                    case SwipeStyleData _:
                        _editingData.BimToEffectVector[handle] = (Quaternion.Inverse(t.rotation) * Quaternion.Euler(vector3)).eulerAngles.ToVbVector3d();
                        break;
                }
            }
        }

        return true;
    }

    private void UpdateEffectVector()
    {
        if (!ReadEffectVector())
        {
            return;
        }

        // Pushes the new vector, redraws the timeline and rebuilds the vector fields.
        BimLinkVisualisations.Override(_editingData.Clone());
        ProjectTimeline.CurrentDateTime.InvokeOnValueChanged();
        UpdateStyleDataVector();
    }

    private void CopyRot()
    {
        Copy(TransformCopyMode.Rotation);
    }

    private void CopyPos()
    {
        Copy(TransformCopyMode.Position);
    }
    
    /// <summary>
    /// Flags are checked by bit, so a combined mode copies both; a part that is not copied stays
    /// default.
    /// </summary>
    private void Copy(TransformCopyMode copyMode)
    {
        var posValue = default(TransformInspectorValue);
        var rotValue = default(TransformInspectorValue);

        if ((copyMode & TransformCopyMode.Position) != 0)
        {
            var pos = GetPositionOffset();
            // Position is copied as an offset from the default position, so pasting on another
            // task keeps the offset relative to that task.
            posValue = new TransformInspectorValue(CoordinateSpaces.Grid, new VbVector3d(pos.x, pos.y, pos.z));
        }
        
        if ((copyMode & TransformCopyMode.Rotation) != 0)
        {
            var rot = GetRotationOffset();
            rotValue = new TransformInspectorValue(CoordinateSpaces.Grid, new VbVector3d(rot.x, rot.y, rot.z));
        }
        
        TransformCopyData.Copy(copyMode, posValue, rotValue);
        // Rebuilds the vector buttons so Paste can become available.
        SetupVectorCopyPaste(_newData as AnimatedStyleData);
    }

    private void PasteRot()
    {
        Paste(TransformCopyMode.Rotation);
    }

    private void PastePos()
    {
        Paste(TransformCopyMode.Position);
    }
    
    private void Paste(TransformCopyMode copyMode)
    {
        var data = TransformCopyData.GetData(copyMode, CoordinateSpaces.Grid);

        if (data.Position.HasValue)
        {
            // A pasted position is used as an offset from the default, matching how Copy stored
            // it.
            var pos = data.Position.Value.Value;
            SetViewItemPosition(pos);
        }
        if (data.Rotation.HasValue)
        {
            var rot = data.Rotation.Value.Value.ToVector3();
            SetViewItemRotation(rot);
        }
    }
}
