/*
 * Defines the Sequence Keyframe panel's unlabeled action list, plus a subclass that adds a
 * project-time picker.
 */
using Deets;

public class SequenceKeyframeSettingsData : IInspectorItemData
{
    public string PanelName => "Sequence Keyframe";

    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.Sequence;

    [DisplayName("")]
    public readonly NamedActionList Actions = new NamedActionList();
}

public class SequenceProjectTimeKeyframeSettingsData : SequenceKeyframeSettingsData
{
    public PickerFieldData ProjectTime;
}
