/*
 * Shows one timeline row's label: when its data value changes, blank labels hide the content, and
 * other labels get a read-only name and the toggle's selected state.
 */
using UnityEngine;

public class ResourceTimelineLabelView : InputLabelView
{
    public readonly EventfulValue<ResourceTimelineLabel> Data = new EventfulValue<ResourceTimelineLabel>();

    [field: Header("Button")]
    [field: SerializeField] public ButtonToggle MainButton { get; private set; }

    protected virtual void Awake()
    {
        // The null-conditional makes clicks do nothing while no data is assigned.
        MainButton.OnClick.AddListener(() => Data.Value?.OnClicked.Invoke());
        Data.OnValueChangedTo += OnDataChanged;
    }

    private void OnDataChanged(ResourceTimelineLabel data)
    {
        MainContentRoot.SetActive(!data.IsBlank);

        if (data.IsBlank)
            return;
        
        Label.text = data.LabelName;
        Label.readOnly = true;
        MainButton.IsOn = data.IsSelected;
    }
}
