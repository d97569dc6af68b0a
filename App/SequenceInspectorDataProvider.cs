/*
 * Fills the Sequence panel when the only inspector target is a Sequence, showing its name, creator
 * and creation time plus Edit, Clone and Delete actions. Renames go straight to the data
 * controller. Edit opens the sequence editor tab and makes the sequence active. Clone picks a name
 * that no stored sequence and no pending name already uses, then asks the controller to clone
 * under that name.
 */
using System.Linq;
using UnityEngine.Events;

public class SequenceInspectorDataProvider : IInspectorDataProvider
{
    public readonly ISequencesDataController DataController;
    public readonly ISequenceDeleteController DeleteController;
    public readonly IActiveSequence ActiveSequence;

    public Feature Feature => Features.Sequences;

    private NamedAction _editSequence = new NamedAction("Edit");
    private NamedAction _cloneAction = new NamedAction("Clone");
    private NamedAction _deleteAction = new NamedAction("Delete");

    public SequenceInspectorDataProvider(
        ISequencesDataController dataController,
        ISequenceDeleteController deleteController,
        IActiveSequence activeSequence)
    {
        DataController = dataController;
        DeleteController = deleteController;
        ActiveSequence = activeSequence;
    }

    public void ProvideData(InspectorData data)
    {
        if (data.Targets.Count == 1 && data.Targets.TryConvertFirst(out Sequence sequence))
        {
            var settings = data.GetOrCreate<SequenceInspectorData>();

            settings.Value.Name.Value.Text.Value = sequence.name;
            // Each call adds a rename handler bound to this sequence, and the handler passes the
            // inner string of the mixed value.
            settings.Value.Name.Value.Text.OnValueChangedTo += (value) => RenameSequence(sequence, value.Value);
            Feature.Enforce(settings.Value)?.AddReadonly(nameof(settings.Value.Name));

            settings.Value.CreatedBy.Value = sequence.creatorId;
            settings.Value.CreationDate.Value = sequence.ReadableCreationTimestamp;

            _editSequence = _editSequence.WithAction(() => EditSequence(sequence));
            _cloneAction = _cloneAction.WithAction(() => CloneSequence(sequence));
            // Clone and Delete pass through the feature's enforcement, while Edit is left as
            // built.
            Feature.Enforce(ref _cloneAction);
            _deleteAction = _deleteAction.WithAction(() => DeleteController.RequestDelete(sequence));
            Feature.Enforce(ref _deleteAction);

            settings.Value.Actions.SetContents(
                new[] { _editSequence, _cloneAction, _deleteAction });
        }
    }


    private void RenameSequence(Sequence sequence, string name)
    {
        DataController.Rename(sequence.guid, name);
    }

    private void EditSequence(Sequence sequence)
    {
        SequenceEditorTab.Open();
        ActiveSequence.Value = sequence;
    }

    private void CloneSequence(Sequence sequence)
    {
        // The predicate treats a name as taken if a stored sequence has it or it is among the
        // pending names, so AppendOrIncrementVersion keeps changing the name until it is free of
        // both.
        var uniqueName = sequence.name.AppendOrIncrementVersion(
            n =>
               DataController.Sequences.Values.Any(seq => seq.name == n) ||
               DataController.PendingNames.Contains(n));

        DataController.Clone(sequence.guid, uniqueName);
    }
}
