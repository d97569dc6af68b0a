/*
 * Deletes camera and project-time keyframes from the active sequence. CanDelete stores the active
 * sequence's guid in a field when a request is made, and OnDelete later uses that stored guid.
 * Keyframes are therefore removed from the sequence that was active at request time, even if the
 * active sequence changes while the dialog is open. The dialog omits the list of names.
 */
using System.Collections.Generic;
using Deets;

public class SequenceKeyframeDeleteController : DeleteHandler<SequenceKeyframe>, ISequenceKeyframeDeleteController
{
    public readonly ISequencesDataController SequencesDataController;
    public readonly IActiveSequence ActiveSequence;

    private string _sequenceGuid;

    public override DeletePriority Priority => DeletePriority.SequenceKeyframes;
    public override Feature Feature => Features.Sequences;
    protected override bool IncludeBodyText => false;

    public SequenceKeyframeDeleteController(IDeleteManager deleteManager, ISequenceKeyframeSelection sequenceKeyframeSelection, ISequencesDataController sequencesDataController, IActiveSequence activeSequence) : base(deleteManager, sequenceKeyframeSelection)
    {
        SequencesDataController = sequencesDataController;
        ActiveSequence = activeSequence;
    }

    protected override bool CanDelete()
    {
        // The field is reset first, so a request with no active sequence leaves null; that blocks
        // the dialog and also makes OnDelete return early.
        _sequenceGuid = null;
        if (ActiveSequence.Value != null)
        {
            _sequenceGuid = ActiveSequence.Value.guid;
        }

        return !string.IsNullOrEmpty(_sequenceGuid);
    }

    protected override void OnDelete(IEnumerable<SequenceKeyframe> sequenceKeyframes)
    {
        if (_sequenceGuid == null)
        {
            return;
        }

        foreach (var sequenceKeyframe in sequenceKeyframes)
        {
            // Keyframes are removed by sequence guid and timestamp, and a keyframe of any other
            // type is skipped.
            if (sequenceKeyframe is SequenceCameraKeyframe cameraKeyframe)
            {
                SequencesDataController.RemoveTransform(_sequenceGuid, cameraKeyframe.DateTime);
            }
            else if (sequenceKeyframe is SequenceProjectTimeKeyframe projectTimeKeyframe)
            {
                SequencesDataController.RemoveProjectTime(_sequenceGuid, projectTimeKeyframe.DateTime);
            }
        }
    }
}
