/*
 * Shows one task row's label and turns its buttons, clicks and rename edits into callbacks on the
 * bound TaskTimelineLabel. Awake wires every control once, and the handlers use the row data that
 * SetItem stores, so a recycled view reports to whichever row it last showed. SetItem sets
 * visibility, indent colour strips, child count, chevron and edit buttons from the row data and
 * the mode.
 */
using UnityEngine;
using UnityEngine.UI;
using VALVIDEX.Programme.UI;

public class TaskTimelineLabelView : InputLabelView
{
    [field: Header("Labels")]
    [field: SerializeField]
    public TMPro.TMP_Text ChildCountLabel { get; private set; }

    [field: Header("Toggles")]
    [field: SerializeField]
    public Button ChevronToggle { get; private set; }

    [field: Header("Buttons")]
    [field: SerializeField]
    public ButtonToggle MainButton { get; private set; }
    [field: SerializeField]
    public Button RenameButton { get; private set; }
    [field: SerializeField]
    public Button DeleteButton { get; private set; }

    [field: Header("Visuals")]
    [field: SerializeField]
    public GameObject VBLabel { get; private set; }
    [field: SerializeField]
    public Image BorderGraphic { get; private set; }
    [field: SerializeField]
    public GameObject ChildCountGraphic { get; private set; }
    [field: SerializeField]
    public GameObject ChevronOnGraphic { get; private set; }
    [field: SerializeField]
    public GameObject ChevronOffGraphic { get; private set; }

    [field: Header("Content Root")]
    [field: SerializeField]
    public LayoutElement IndentVisualContentRoot { get; private set; }
    [field: SerializeField]
    public HorizontalLayoutGroup LabelLayout { get; private set; }
    [field: SerializeField]
    public TimelineLabelMaskableGraphic IndentVisualMask { get; private set; }

    [field: SerializeField]
    public GameObject HoverableContent { get; private set; }

    [field: Header("Pointer Handler")]
    [field: SerializeField]
    public PointerHandler PointerHandler { get; private set; }

    /// <summary>
    /// Null until the first SetItem, so the handlers use null-conditional calls and do nothing
    /// before a row is bound.
    /// </summary>
    private TaskTimelineLabel _taskRowLabelData;

    /// <summary>
    /// Pixel gap and strip width for the indent colour quads.
    /// </summary>
    private readonly int Spacing = 5;
    private readonly int QuadWidth = 3;

    private void Awake()
    {
        DeleteButton.onClick.AddListener(() => { _taskRowLabelData?.OnDeleted(); });
        // Asks for the opposite of the current expanded state; the chevron graphics change only
        // when SetItem runs again.
        ChevronToggle.onClick.AddListener(() => { _taskRowLabelData?.OnExpanded(!_taskRowLabelData.IsExpanded); });

        Label.OnClicked += () =>  _taskRowLabelData?.OnClicked() ;
        Label.OnDoubleClicked +=  () => _taskRowLabelData?.OnDoubleClicked();

        PointerHandler.OnPointerEnter += (_) => ShowHoverableContent(true);
        PointerHandler.OnPointerExit +=  (_) => ShowHoverableContent(false);

        // Every edit ends on this event, but only a rename started by RenameButton, which clears
        // readOnly, is reported; the label is then locked again.
        Label.onEndEdit.AddListener((string input) =>
        {
            if (Label.readOnly)
            {
                return;
            }

            _taskRowLabelData?.OnRenamed(input);
            Label.readOnly = true;
        });
        RenameButton.onClick.AddListener(() =>
        {
            Label.readOnly = false;
            Label.EnableAndSelectInput();
        });

        HoverableContent.SetActive(false);
    }

    public void SetItem(TaskTimelineLabel taskRowData, TaskTimelineMode taskTimelineMode, bool isEditMode, bool isLeafMode)
    {
        _taskRowLabelData = taskRowData;

        MainContentRoot.SetActive(!_taskRowLabelData.IsBlank);

        // Blank rows hide their main content and skip the rest of the setup.
        if (_taskRowLabelData.IsBlank)
            return;

        // Vertical Bar Color Indicator.
        var showIndentVisualContent = taskTimelineMode == TaskTimelineMode.Gantt && (!isLeafMode ? _taskRowLabelData.ParentColours.Count > 0 : _taskRowLabelData.ParentColourIndentLevel > 0);
        IndentVisualContentRoot.gameObject.SetActive(showIndentVisualContent);

        if (showIndentVisualContent)
        {
            var indentLevel = !isLeafMode ? _taskRowLabelData.ParentColours.Count : _taskRowLabelData.ParentColourIndentLevel;
            // Width of n strips and the n-1 gaps between them, e.g. 3 levels give 3*3 + 2*5 = 19.
            IndentVisualContentRoot.minWidth = (indentLevel * QuadWidth) + ((indentLevel - 1) * Spacing);
            var quadColours = !isLeafMode ? _taskRowLabelData.ParentColours : _taskRowLabelData.ParentColours.GetRange(_taskRowLabelData.ParentColours.Count - indentLevel, indentLevel);
            IndentVisualMask.SetQuads(quadColours);
        }

        Label.text = _taskRowLabelData.LabelName;
        Label.readOnly = true;

        MainButton.IsOn = _taskRowLabelData.IsSelected;

        ChildCountGraphic.SetActive(_taskRowLabelData.ChildCount > 0 && taskTimelineMode != TaskTimelineMode.Dot);
        ChildCountLabel.text = _taskRowLabelData.ChildCount.ToString();
        BorderGraphic.color = _taskRowLabelData.Color;

        ChevronToggle.gameObject.SetActive(_taskRowLabelData.ChildCount > 0 && taskTimelineMode != TaskTimelineMode.Dot);
        // Without a chevron the label gets 5 px of left padding.
        LabelLayout.padding.left = ChevronToggle.gameObject.activeSelf ? 0 : 5;
        ChevronOnGraphic.SetActive(_taskRowLabelData.IsExpanded);
        ChevronOffGraphic.SetActive(!_taskRowLabelData.IsExpanded);

        // Rename and delete are shown only for rows with IsVBCreated while editing.
        RenameButton.gameObject.SetActive(_taskRowLabelData.IsVBCreated & isEditMode);
        DeleteButton.gameObject.SetActive(_taskRowLabelData.IsVBCreated & isEditMode);
        VBLabel.SetActive(_taskRowLabelData.IsVBCreated);
    }

    private void ShowHoverableContent(bool show)
    {
        // Hover content opens only when both rename and delete are visible, that is, on such rows
        // in edit mode.
        if (show && RenameButton.gameObject.activeSelf && DeleteButton.gameObject.activeSelf)
        {
            HoverableContent.SetActive(true);
        }
        else
        {
            HoverableContent.SetActive(false);
        }
    }
}
