/*
 * Turns a selected path keyframe into a timeline jump: the current time is set to its timestamp
 * and the selection is replaced by the keyframe's owner. The selection is also cleared whenever
 * PullingAllInstruments becomes true.
 */
using System;

#pragma warning disable CS0067

public class StreamObjectPathKeyframeSelectionController : IDisposable
{
    public readonly ISelection Selection;
    public readonly IStreamTimeline StreamTimeline;

    public StreamObjectPathKeyframeSelectionController(ISelection selection, IStreamTimeline streamTimeline)
    {
        Selection = selection;
        StreamTimeline = streamTimeline;

        StreamTimeline.PullingAllInstruments.OnValueChangedTo += OnPullingInstruments;
        Selection.OnItemAdded += OnItemSelected;
    }

    public void Dispose()
    {
        StreamTimeline.PullingAllInstruments.OnValueChangedTo -= OnPullingInstruments;
        Selection.OnItemAdded -= OnItemSelected;
    }

    private void OnPullingInstruments(bool isPull)
    {
        if(isPull)
        {
            Selection.Clear();
        }
    }

    private void OnItemSelected(ISelectable selectable)
    {
        if (selectable is StreamObjectPathKeyframe curve)
        {
            StreamTimeline.CurrentDateTime.Value = curve.DateTime;
            // The keyframe is replaced by its owner, so the keyframe itself does not stay
            // selected.
            Selection.SetContents(curve.Owner);
        }
    }
}
