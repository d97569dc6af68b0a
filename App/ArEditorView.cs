/*
 * Binds an AR view editor panel to the active AR view's observable state and turns panel input
 * back into the public events. Awake connects the widgets to those events and subscribes to the
 * active view's filter mode, visibility sets, date-range flag and start and end dates. Start
 * pushes the current values into the widgets once. OnDestroy removes the same subscriptions and
 * then tells the active view that the editor closed. Date pickers are kept inside the project
 * timeline's range, and a reentrancy flag stops the panel's own date writes from starting another
 * refresh.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WinDocky;
using Zenject;

public class ArEditorView : DeferCallsUntilEnabledBehaviour, IArEditorView
{
    /// <summary>
    /// Source of every value the panel shows; OnDestroy also calls OnEditorViewClosed on it after
    /// unsubscribing.
    /// </summary>
    [Inject] public readonly IActiveArView ActiveArView;
    [Inject] public readonly IProjectTimeline ProjectTimeline;

    /// <summary>
    /// Each event starts with an empty delegate, so the widget listeners can invoke it without a
    /// null check even when nothing has subscribed.
    /// </summary>
    public event Action<string> OnRename = delegate { };
    public event Action OnSaveClicked = delegate { };
    public event Action OnPublishClicked = delegate { };
    public event Action OnSelectGroundClicked = delegate { };
    public event Action OnDownloadImageTarget = delegate { };

    [field: Header("General")]
    [field: SerializeField] public TMP_InputField EditName { get; private set; }
    [field: SerializeField] public GameObject LowHardwareIndicator { get; private set; }
    [field: SerializeField] public GameObject MedHardwareIndicator { get; private set; }
    [field: SerializeField] public GameObject HighHardwareIndicator { get; private set; }
    [field: SerializeField] public GameObject ViewSizeLabel { get; private set; }
    [field: SerializeField] public GameObject ARGroundAnchorErrorPanel { get; private set; }
    [field: SerializeField] public TMP_InputField ViewSizeText { get; private set; }

    [field: Header("Dropdowns")]
    [field: SerializeField] public VisibilitySetQualityDropDown QualityDropDown { get; private set; }

    [field: Header("Time Settings")]
    [field: SerializeField] public GameObject DateRangeGroup { get; private set; }
    [field: SerializeField] public TBToggleBinary HasDateRangeToggle { get; private set; }
    [field: SerializeField] public Deets.PickerFieldView StartDateField { get; private set; }
    [field: SerializeField] public Deets.PickerFieldView EndDateField { get; private set; }

    [field: Header("Buttons")]
    [field: SerializeField] public Button SaveButton { get; private set; }
    [field: SerializeField] public Button PublishButton { get; private set; }
    [field: SerializeField] public Button SelectGroundButton { get; private set; }
    [field: SerializeField] public Button DownloadImageTargetButton { get; private set; }

    [field: Header("Tab")]
    [field: SerializeField] public TabContent TabContent { get; private set; }

    /// <summary>
    /// A property, so it is evaluated again on every refresh rather than cached.
    /// </summary>
    public bool CanTime => Features.ARTime.CanWrite;

    /// <summary>
    /// Reentrancy guard: OnDatesChanged may write StartDate and EndDate, and those writes raise
    /// OnValueChanged, which is subscribed to OnDatesChanged again.
    /// </summary>
    bool _ignoreDatesChanged;

    protected virtual void Awake()
    {
        // The lambdas read the event fields when they are invoked, so subscribers added after
        // Awake are still reached.
        EditName.onValueChanged.AddListener(text => OnRename(text));
        SaveButton.onClick.AddListener(() => OnSaveClicked());
        PublishButton.onClick.AddListener(() => OnPublishClicked());
        SelectGroundButton.onClick.AddListener(() => OnSelectGroundClicked());
        DownloadImageTargetButton.onClick.AddListener(() => OnDownloadImageTarget());
        QualityDropDown.OnValue += OnGlobalQuality;

        // Undone by the matching UnBind on the same observable in OnDestroy.
        HasDateRangeToggle.Bind(ActiveArView.HasDateRange);

        ActiveArView.CurrentFilterMode.OnValueChanged += SetIndicator;
        ActiveArView.CurrentVisibilitySets.OnCollectionModified += ResetDropdown;
        ActiveArView.HasDateRange.OnValueChanged += SetDatePickerInteractable;
        ActiveArView.StartDate.OnValueChanged += OnDatesChanged;
        ActiveArView.EndDate.OnValueChanged += OnDatesChanged;
    }

    protected virtual void Start()
    {
        // Initial pass so the widgets show the current state before any change notification
        // arrives.
        OnDatesChanged();
        SetDatePickerInteractable();
        SetIndicator();
        ResetDropdown();
    }

    protected virtual void OnDestroy()
    {
        HasDateRangeToggle.UnBind(ActiveArView.HasDateRange);
        ActiveArView.CurrentFilterMode.OnValueChanged -= SetIndicator;
        ActiveArView.CurrentVisibilitySets.OnCollectionModified -= ResetDropdown;
        ActiveArView.HasDateRange.OnValueChanged -= SetDatePickerInteractable;
        ActiveArView.StartDate.OnValueChanged -= OnDatesChanged;
        ActiveArView.EndDate.OnValueChanged -= OnDatesChanged;
        ActiveArView.OnEditorViewClosed();
    }

    /// <summary>
    /// Hides the whole date group when CanTime is false. The pickers are editable only when CanTime
    /// and HasDateRange are both true. It then recomputes the picker bounds, because the range flag
    /// decides which bounds apply, and rewrites the labels even if the guard made OnDatesChanged
    /// return early.
    /// </summary>
    private void SetDatePickerInteractable()
    {
        DateRangeGroup.SetActive(CanTime);
        HasDateRangeToggle.SetInteractable(CanTime);

        StartDateField.FieldIsInteractable = CanTime && ActiveArView.HasDateRange;
        EndDateField.FieldIsInteractable = CanTime && ActiveArView.HasDateRange;
        OnDatesChanged();
        SetDateTimes();
    }

    private void OnDatesChanged()
    {
        if (_ignoreDatesChanged) return;
        _ignoreDatesChanged = true;

        // Make sure we've got values
        var start = ActiveArView.StartDate;
        var end = ActiveArView.EndDate;
        var projectRange = ProjectTimeline.ProjectDateRange.Value;

        // default(DateTime) counts as unset. Writing Value re-enters OnDatesChanged, which the
        // guard turns into an immediate return.
        if (start.Value == default) start.Value = projectRange.StartDateTime;
        if (end.Value == default) end.Value = projectRange.FinishDateTime;

        // Determine valid range based on date range toggle
        var maxDate = projectRange.FinishDateTime;
        var minDate = projectRange.StartDateTime;
        // With the range disabled, both pickers span the whole project range. With it enabled,
        // each picker is bounded by the other date, one day apart. For example, a start of Jan 10
        // gives the end picker a candidate minimum of Jan 11, which is then combined with the end
        // date through Min.
        if (ActiveArView.HasDateRange)
        {
            minDate = start.Value.AddDays(1).Min(end);
            maxDate = end.Value.AddDays(-1).Max(start);
        }

        // SetValue is passed as the pick callback, so a picked date goes straight into the
        // observable and its change notification runs this method again.
        StartDateField.SetDatePicker(start.SetValue, start.Value, projectRange.StartDateTime, maxDate);
        EndDateField.SetDatePicker(end.SetValue, end.Value, minDate, projectRange.FinishDateTime);

        SetDateTimes();

        _ignoreDatesChanged = false;
    }

    private void SetDateTimes()
    {
        // "d" is the current culture's short date pattern.
        StartDateField.ValueText.text = ActiveArView.HasDateRange ? ActiveArView.StartDate.Value.ToString("d") : "Time Range Disabled";
        EndDateField.ValueText.text = ActiveArView.HasDateRange ? ActiveArView.EndDate.Value.ToString("d") : "Time Range Disabled";
    }

    public void SetName(string name)
    {
        EditName.text = name;
    }

    public void OnGlobalQuality(VisibilitySetQuality quality)
    {
        ActiveArView.CurrentFilterModeValueQuality.ForceSetValue(quality);
    }

    /// <summary>
    /// Shows a quality only when every supported visibility set reports the same one. If the
    /// qualities are mixed or no supported set exists, it sets -1 to clear the selection.
    /// SetValueWithoutNotify keeps this refresh from calling back into OnGlobalQuality.
    /// </summary>
    private void ResetDropdown()
    {
        var mixedValue = new MixedValue<VisibilitySetQuality>();
        var foundSupportedSet = false;

        foreach (var visibilitySet in ActiveArView.CurrentVisibilitySets)
        {
            if (visibilitySet.IsUnsupported) continue;

            mixedValue.SetValue(visibilitySet.Quality);
            foundSupportedSet = true;
            // Once the accumulated value reports mixed, later sets cannot change the outcome.
            if (mixedValue.IsMixed) break;
        }

        if (mixedValue.IsMixed || !foundSupportedSet)
        {
            QualityDropDown.Dropdown.SetValueWithoutNotify(-1);
            return;
        }

        // Dropdown options follow the enum's name order, so the enum value is turned into its
        // position.
        var index = EnumNames<VisibilitySetQuality>.GetIndex(mixedValue.Value);
        QualityDropDown.Dropdown.SetValueWithoutNotify(index);
    }

    /// <summary>
    /// At most one indicator is shown, the one matching the current mode. Any other mode shows
    /// none.
    /// </summary>
    private void SetIndicator()
    {
        LowHardwareIndicator.SetActive(ActiveArView.CurrentFilterMode.Value == ProjectFilterMode.LowPerformance);
        MedHardwareIndicator.SetActive(ActiveArView.CurrentFilterMode.Value == ProjectFilterMode.MedPerformance);
        HighHardwareIndicator.SetActive(ActiveArView.CurrentFilterMode.Value == ProjectFilterMode.HighPerformance);

        // The label hides when the size is 0, but the text is still updated. For example, 12.5 is
        // formatted as "12.50 MB".
        ViewSizeLabel.SetActive(ActiveArView.CurrentFilterModeValue.Value != 0);
        ViewSizeText.text = $"{ActiveArView.CurrentFilterModeValue.Value:F2} MB";
    }

    public void SetGroundAnchorError(bool isEnabled)
    {
        ARGroundAnchorErrorPanel.SetActive(isEnabled);
    }
}
