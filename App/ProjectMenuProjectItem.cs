/*
 * A recycled list row for one project. Set copies a data object into the label, badge and toggles,
 * and the toggle listeners call that data's callbacks. Data is cleared during Set, so the toggle
 * changes Set makes fire no callbacks. A deselect is checked one delayed call later and reverted
 * unless a selection happened in that same frame.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProjectMenuProjectItem : RecyclingListViewItem
{
    /// <summary>
    /// Static, so it is shared by all rows: a selection on any row in the current frame stops the
    /// other rows from re-selecting themselves.
    /// </summary>
    private static int _lastSelectionChangeFrame = 0;

    [field: Header("Label")]
    [field: SerializeField] public TBInputLabel MainLabel { get; private set; }
    [field: SerializeField] public TMP_Text LabelText { get; private set; }

    [field: Header("Buttons")]
    [field: SerializeField] public Toggle MainToggle { get; private set; }

    [field: Header("Toggles")]
    [field: SerializeField] public Toggle SelectedToggle { get; private set; }

    [field: Header("GameObjects")]
    [field: SerializeField] public GameObject Label { get; private set; }

    public ProjectMenuProjectItemData Data { get; private set; }

    protected virtual void Awake()
    {
        MainToggle.onValueChanged.AddListener(OnMainToggleChanged);
        SelectedToggle.onValueChanged.AddListener(OnArchiveSelectToggled);
    }

    public void Set(ProjectMenuProjectItemData data)
    {
        Data = null;

        MainLabel.text = data.projectName;
        // The badge reads "Newer Version" when that flag is set and otherwise shows the last
        // access date as a short date; it hides when neither applies, with a default date counting
        // as none.
        Label.SetActive(data.isNewerVersion || data.lastAccessDate != default);
        LabelText.text = data.isNewerVersion ? "Newer Version" : data.lastAccessDate.ToString("d");
        SelectedToggle.gameObject.SetActive(data.isDeleted);
        SelectedToggle.isOn = data.isArchiveSelected;
        // Deleted projects never show as selected; for them only the archive toggle is visible.
        MainToggle.isOn = !data.isDeleted && data.isSelected;

        Data = data;
    }

    private void OnMainToggleChanged(bool isOn)
    {
        if (Data == null) { return; }

        if (isOn && !Data.isDeleted)
        {
            Data.onSelected();
            _lastSelectionChangeFrame = Time.frameCount;
        }
        else
        {
            // Delay to stop flicker when deselecting and re selecting
            DelayCall.AddUnique(CheckReSelect);
        }
    }

    private void CheckReSelect()
    {
        if (_lastSelectionChangeFrame != Time.frameCount)
        {
            MainToggle.isOn = !Data.isDeleted;
        }
    }

    private void OnArchiveSelectToggled(bool isOn)
    {
        // Null until Set has run, so archive toggles before then are ignored.
        Data?.onArchiveSelected(isOn);
    }
}
