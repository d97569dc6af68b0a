/*
 * Connects the task timeline toolbar to the injected timeline and settings. Each toggle is bound
 * to a shared value, and which toggles are visible follows edit mode and layout mode. A local
 * bool, ModeIsCake, stands between the layout toggle and the timeline's mode enum and translates
 * in both directions. The two scroll rects, one for labels and one for rows, are kept in step: a
 * scrollbar drag, a requested scroll position and the start of a scroll in either rect all act on
 * both. Every binding and subscription made in Awake is undone in OnDestroy.
 */
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class TaskTimelineModeView : MonoBehaviour
{
    [field: SerializeField]
    public TBToggleBinary EditTasksToggle { get; private set; }

    [field: SerializeField]
    public TBToggleBinary CreateMoveToggle { get; private set; }

    [field: SerializeField]
    public TBToggleBinary TrimNormalizeToggle { get; private set; }

    [field: SerializeField]
    public TBToggleBinary LayoutModeToggle { get; private set; }

    [field: Header("Task Editing")]
    [field: SerializeField]
    public GameObject TaskEditPadding { get; private set; }

    [field: Header("Smooth Scrolls")]
    [field: SerializeField]
    public SmoothScrollRect LabelScrollRect { get; private set; }

    [field: SerializeField]
    public SmoothScrollRect RowScrollRect { get; private set; }

    [field: Header("Scroll Bar")]
    [field: SerializeField]
    public ManualDragScrollbar VerticalScrollbar { get; private set; }

    /// <summary>
    /// True for Cake layout and false for Gantt; the layout toggle edits this value and
    /// OnLayoutModeChanged writes it back to TaskTimeline.Mode.
    /// </summary>
    readonly EventfulValue<bool> ModeIsCake = new EventfulValue<bool>();

    [Inject]
    public readonly ITaskTimeline TaskTimeline;

    [Inject]
    public readonly ITaskTimelineSettings TaskTimelineSettings;

    protected virtual void Awake()
    {
        EditTasksToggle.Bind(TaskTimelineSettings.IsEditingTasks);
        CreateMoveToggle.Bind(TaskTimeline.IsCreatingSubTasks);
        TrimNormalizeToggle.Bind(TaskTimeline.IsTrimming);
        LayoutModeToggle.Bind(ModeIsCake);

        ModeIsCake.OnValueChangedTo += OnLayoutModeChanged;
        TaskTimeline.IsCreatingSubTasks.OnValueChanged += SetTaskModeToggle;
        TaskTimelineSettings.IsEditingTasks.OnValueChangedTo += SetEditElements;
        TaskTimeline.ScrollToVerticalNormalizedPosition.OnValueChangedTo += ScrollToPosition;
        VerticalScrollbar.OnDragValueChanged += OnManualScroll;
        // Brings the view in line with the current values now; the subscriptions above react only
        // to later changes.
        SetEditElements(TaskTimelineSettings.IsEditingTasks.Value);
        // If this changes ModeIsCake, OnLayoutModeChanged runs and writes the same mode back to
        // the timeline.
        SetLayoutModeToggle(TaskTimeline.Mode.Value);
        SetEditTasksToggleActive();

        LabelScrollRect.OnStartScrolling += ResetScrollRects;
        RowScrollRect.OnStartScrolling += ResetScrollRects;

        FeatureEnforcer.Enforce(Features.TaskTimeline, EditTasksToggle);
    }

    protected virtual void OnDestroy()
    {
        EditTasksToggle.UnBind(TaskTimelineSettings.IsEditingTasks);
        CreateMoveToggle.UnBind(TaskTimeline.IsCreatingSubTasks);
        TrimNormalizeToggle.UnBind(TaskTimeline.IsTrimming);
        LayoutModeToggle.UnBind(ModeIsCake);

        ModeIsCake.OnValueChangedTo -= OnLayoutModeChanged;
        TaskTimeline.IsCreatingSubTasks.OnValueChanged -= SetTaskModeToggle;
        TaskTimelineSettings.IsEditingTasks.OnValueChangedTo -= SetEditElements;
        TaskTimeline.ScrollToVerticalNormalizedPosition.OnValueChangedTo -= ScrollToPosition;
        VerticalScrollbar.OnDragValueChanged -= OnManualScroll;
        LabelScrollRect.OnStartScrolling -= ResetScrollRects;
        RowScrollRect.OnStartScrolling -= ResetScrollRects;
    }

    /// <summary>
    /// A scrollbar drag sets both rects directly, so labels and rows stay aligned.
    /// </summary>
    void OnManualScroll(float normalizedPosition)
    {
        LabelScrollRect.SetNormalizedVerticalPosition(normalizedPosition);
        RowScrollRect.SetNormalizedVerticalPosition(normalizedPosition);
    }

    /// <summary>
    /// A requested position goes through each rect's ScrollToPosition, rather than being set
    /// directly as a drag is.
    /// </summary>
    void ScrollToPosition(float normalizedPosition)
    {
        LabelScrollRect.ScrollToPosition(normalizedPosition);
        RowScrollRect.ScrollToPosition(normalizedPosition);
    }

    void ResetScrollRects()
    {
        LabelScrollRect.ResetScrolling();
        RowScrollRect.ResetScrolling();
    }

    /// <summary>
    /// Edit mode shows the padding and the create/move toggle and hides the layout toggle. The trim
    /// toggle is then re-evaluated because its visibility also depends on edit mode.
    /// </summary>
    void SetEditElements(bool isEditing)
    {
        TaskEditPadding.SetActive(isEditing);
        LayoutModeToggle.gameObject.SetActive(!isEditing);
        CreateMoveToggle.gameObject.SetActive(isEditing);
        SetTaskModeToggle();
    }

    void SetTaskModeToggle()
    {
        // Trim is offered only while editing tasks and not creating sub-tasks.
        TrimNormalizeToggle.gameObject.SetActive(TaskTimelineSettings.IsEditingTasks && !TaskTimeline.IsCreatingSubTasks);
    }

    void SetLayoutModeToggle(TaskTimelineMode mode)
    {
        ModeIsCake.Value = mode == TaskTimelineMode.Cake;
    }

    /// <summary>
    /// Switching layout resets both scroll rects and re-checks the edit toggle, which is shown only
    /// in Gantt mode.
    /// </summary>
    void OnLayoutModeChanged(bool isCake)
    {
        TaskTimeline.Mode.Value = isCake ? TaskTimelineMode.Cake : TaskTimelineMode.Gantt;
        ResetScrollRects();
        SetEditTasksToggleActive();
    }

    void SetEditTasksToggleActive()
    {
        EditTasksToggle.gameObject.SetActive(TaskTimeline.Mode.Value == TaskTimelineMode.Gantt);
    }
}
