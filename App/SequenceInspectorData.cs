/*
 * Describes the Sequence panel: an unlabeled action list, a name field with the "Enter Name..."
 * placeholder, and creator and creation date text.
 */
using Deets;
using TMPro;

public class SequenceInspectorData : IInspectorItemData
{
    public string PanelName => "Sequence";

    public InspectorPanelPriority PanelPriority => InspectorPanelPriority.Sequence;

    [DisplayName("")]
    public readonly NamedActionList Actions = new NamedActionList();

    public readonly EventfulValue<InputFieldData> Name = new EventfulValue<InputFieldData>(
        new InputFieldData(null, "Enter Name..."));

    public EventfulValue<string> CreatedBy = new EventfulValue<string>();

    public EventfulValue<string> CreationDate = new EventfulValue<string>();
}
