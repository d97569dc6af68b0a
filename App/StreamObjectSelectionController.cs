/*
 * Keeps the stream-object selection consistent with other events. Adding an item that is neither
 * an alert nor a stream object clears it, and so does a pull of all instruments. Objects removed
 * from the filtered set are also removed from it. Handlers attach in the constructor and detach in
 * Dispose.
 */
using System;

#pragma warning disable CS0067

public class StreamObjectSelectionController : IDisposable
{
    public readonly IStreamedObjectSelection Selection;
    public readonly IStreamTimeline StreamTimeline;
    public readonly ISensGridModels SensGridModels;

    public StreamObjectSelectionController(IStreamedObjectSelection selection, IStreamTimeline streamTimeline, ISensGridModels sensGridModels)
    {
        Selection = selection;
        StreamTimeline = streamTimeline;
        SensGridModels = sensGridModels;

        Selection.Base.OnItemAdded += OnSelectionAdded;
        StreamTimeline.PullingAllInstruments.OnValueChangedTo += OnPullingAllInstruments;
        SensGridModels.FilteredObjects.OnItemRemoved += OnFilteredItemRemoved;
    }

    public void Dispose()
    {
        Selection.Base.OnItemAdded -= OnSelectionAdded;
        StreamTimeline.PullingAllInstruments.OnValueChangedTo -= OnPullingAllInstruments;
        SensGridModels.FilteredObjects.OnItemRemoved -= OnFilteredItemRemoved;
    }

    private void OnPullingAllInstruments(bool isPull)
    {
        if(isPull)
        {
            Selection.Clear();
        }
    }

    private void OnSelectionAdded(ISelectable selection)
    {
        // Alerts and stream objects may be added alongside the current selection; any other item
        // type clears it.
        if (selection is LorsaniaSensGridAlert || selection is StreamObject)
        {
            return;
        }
        
        Selection.Clear();
    }
    
    private void OnFilteredItemRemoved(StreamObject streamObject)
    {
        // An object filtered out of view should not stay selected.
        Selection.Remove(streamObject);
    }
}
