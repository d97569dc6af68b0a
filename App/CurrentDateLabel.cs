/*
 * Shows the timeline's current date and time in a text label and an input field, each optional.
 * OnEnable subscribes to the timeline's changes to keep them updated, and OnDisable removes that
 * subscription.
 */
using TMPro;
using UnityEngine;
using Zenject;

public class CurrentDateLabel : MonoBehaviour
{
    /// <summary>
    /// Abbreviated day name, two-digit day, abbreviated month and two-digit year, then a 24-hour
    /// hour without padding and minutes.
    /// </summary>
    public const string DateFormat = "ddd dd MMM yy H:mm";
    
    [field: SerializeField] public TMP_Text DateLabel { get; private set; }
    [field: SerializeField] public TMP_InputField DateLabelInput { get; private set; }
    [Inject] public readonly IProjectTimeline ProjectTimeline;

    protected virtual void OnEnable()
    {
        if (ProjectTimeline == null) 
        {
            if (DateLabel != null) DateLabel.text = "CurrentDateLabel Not Initialized";
            if (DateLabelInput != null) DateLabelInput.text = "CurrentDateLabel Not Initialized";
            return;
        }
        ProjectTimeline.CurrentDateTime.InvokeAndRegisterOnValueChanged(OnCurrentDateChanged);
    }

    protected virtual void OnDisable()
    {
        if (ProjectTimeline == null) return;
        ProjectTimeline.CurrentDateTime.OnValueChanged -= OnCurrentDateChanged;
    }

    private void OnCurrentDateChanged()
    {
        if (DateLabel != null) DateLabel.text = ProjectTimeline.CurrentDateTime.Value.ToString(DateFormat);
        if (DateLabelInput != null) DateLabelInput.text = ProjectTimeline.CurrentDateTime.Value.ToString(DateFormat);
    }
}
