/*
 * Keeps three things in step: the alert selection, the stream-object selection, and each object's
 * current or selected alert. Selecting a stream object clears the alert selection, remembers the
 * object, and then mirrors its CurrentAlert into the alert selection until the object is
 * deselected. Selecting or deselecting an alert while no object is remembered writes the object's
 * SelectedAlert instead. Adding anything other than an alert or stream object clears alerts, and
 * pulling all instruments clears both selections.
 */
using System;
using UnityEngine;

public class LorsaniaSensGridAlertSelectionController : IDisposable
{
    public readonly ILorsaniaSensGridAlertSelection AlertSelection;
    public readonly IStreamedObjectSelection StreamedObjectSelection;
    public readonly IStreamTimeline StreamTimeline;
    /// <summary>
    /// Set while a stream object is selected and reset to null when one is removed. It decides
    /// which way alert changes flow.
    /// </summary>
    private StreamObject _currentObject;

    public LorsaniaSensGridAlertSelectionController(ILorsaniaSensGridAlertSelection selection, IStreamedObjectSelection streamObjectsSelection, IStreamTimeline streamTimeline)
    {
        AlertSelection = selection;
        StreamedObjectSelection = streamObjectsSelection;
        StreamTimeline = streamTimeline;

        AlertSelection.Base.OnItemAdded += OnSelectionAdded;
        AlertSelection.OnItemAdded += OnAlertAdded;
        AlertSelection.OnItemRemoved += OnAlertRemoved;

        StreamedObjectSelection.OnItemAdded += OnStreamObjectAdded;
        StreamedObjectSelection.OnItemRemoved += OnStreamObjectRemoved;
        StreamTimeline.PullingAllInstruments.OnValueChangedTo += OnPullingInstruments;
    }

    public void Dispose()
    {
        AlertSelection.Base.OnItemAdded -= OnSelectionAdded;
        AlertSelection.OnItemAdded -= OnAlertAdded;
        AlertSelection.OnItemRemoved -= OnAlertRemoved;

        StreamedObjectSelection.OnItemAdded -= OnStreamObjectAdded;
        StreamedObjectSelection.OnItemRemoved -= OnStreamObjectRemoved;
        StreamTimeline.PullingAllInstruments.OnValueChangedTo -= OnPullingInstruments;
    }

    private void OnPullingInstruments(bool isPull)
    {
        if (isPull)
        {
            AlertSelection.Clear();
            StreamedObjectSelection.Clear();
        }
    }

    private void OnSelectionAdded(ISelectable selection)
    {
        // Alerts and stream objects may be selected together; anything else drops the alert
        // selection.
        if (selection is not LorsaniaSensGridAlert && selection is not StreamObject)
        {
            AlertSelection.Clear();
        }
    }

    private void OnAlertAdded(LorsaniaSensGridAlert alert)
    {
        // Only when no stream object is remembered; otherwise the alert selection is driven from
        // that object's CurrentAlert.
        if (_currentObject == null)
        {
            alert.StreamObject.SelectedAlert.Value = alert.DatumAlert;
        }
    }
    private void OnAlertRemoved(LorsaniaSensGridAlert alert)
    {
        if (_currentObject == null)
        {
            alert.StreamObject.SelectedAlert.Value = null;
        }
    }

    private void OnStreamObjectAdded(StreamObject streamObject)
    {
        // Cleared first so that the newly selected object's current alert replaces any earlier
        // one.
        AlertSelection.Clear();
        _currentObject = streamObject;

        // SetSelectedAlert stays registered until OnStreamObjectRemoved unregisters it for this
        // object.
        streamObject.CurrentAlert.InvokeAndRegisterOnValueChangedTo(SetSelectedAlert);
    }

    private void SetSelectedAlert(LorsaniaSensGridInstrument.DatumAlert datumAlert)
    {
        if (datumAlert != null)
        {
            // Replaces the whole alert selection with this one alert; a null current alert empties
            // it.
            AlertSelection.SetContents(datumAlert.Alert);
        }
        else
        {
            AlertSelection.Clear();
        }
    }

    private void OnStreamObjectRemoved(StreamObject streamObject)
    {
        _currentObject = null;
        streamObject.CurrentAlert.OnValueChangedTo -= SetSelectedAlert;
    }
}
