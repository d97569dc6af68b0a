/*
 * Deletes selected sequences by passing each one's guid to the sequences data controller's Remove,
 * using the base filtering and dialog.
 */
using Zenject;

public class SequenceDeleteController : DeleteHandler<Sequence>, ISequenceDeleteController
{
    private readonly ISequencesDataController _sequencesDataController;

    public override DeletePriority Priority => DeletePriority.Sequences;
    public override Feature Feature => Features.Sequences;

    public SequenceDeleteController(IDeleteManager deleteManager, ISequenceSelection sequenceSelection, ISequencesDataController sequencesDataController) : base(deleteManager, sequenceSelection)
    {
        _sequencesDataController = sequencesDataController;
    }

    protected override void OnDelete(System.Collections.Generic.IEnumerable<Sequence> sequences)
    {
        // There is one Remove call per sequence, in the order given.
        foreach (var sequence in sequences)
        {
            _sequencesDataController.Remove(sequence.guid);
        }

    }
}
