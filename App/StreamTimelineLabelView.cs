/*
 * Shows one timeline label: whenever Data changes, the text, read-only flag and button toggle are
 * refreshed from it, and each button click runs the current data's click callback.
 */
using UnityEngine;

public class StreamTimelineLabelView : InputLabelView
{
    [field: Header("Button"), SerializeField]
    public ButtonToggle MainButton { get; private set; }
    
    public readonly EventfulValue<StreamTimelineLabel> Data = new EventfulValue<StreamTimelineLabel>();

    protected virtual void Awake()
    {
        MainButton.OnClick.AddListener(() =>
        {
            // Before any data is set, or when it has no callback, a click does nothing.
            Data.Value?.OnClicked?.Invoke();
        });

        Data.OnValueChangedTo += OnDataChanged;
    }
    
    /// <summary>
    /// Labels are always shown read-only and mirror the selection state.
    /// </summary>
    private void OnDataChanged(StreamTimelineLabel data)
    {
        Label.text = data.LabelName;
        Label.readOnly = true;
        MainButton.IsOn = data.IsSelected;
    }
}
