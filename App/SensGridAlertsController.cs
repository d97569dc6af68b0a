/*
 * Keeps per-project alert lists for active projects and joins each alert to the matching active
 * instrument by instrument ID. Project add and remove events load or drop a project's alerts and
 * its instrument set. Instrument add and remove events bind or unbind that instrument's alerts.
 * Alerts arriving from the hub connection are deferred through DelayCall and stored in AllAlerts.
 * When their instrument is active they are also placed in ActiveAlerts and announced with a toast.
 * AllAlerts holds every known alert of a project, while ActiveAlerts holds only those currently
 * bound to a stream object, so an instrument that returns is rebound from AllAlerts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SensGrid;

/// <summary>
/// Auxiliary class for Alarm data of a Sensor
/// </summary>
public class SensGridAlarmData
{
    public readonly long Code;
    public readonly long IndexLevel;
    public readonly string Name;
    public readonly string ProjectAlarmCode;
    public readonly string ActionCode;
    /// <summary>
    /// Attribute pairs are appended in call order; a repeated attribute name is kept as a separate
    /// entry.
    /// </summary>
    public List<KeyValuePair<string, string>> Data = new();
    
    public SensGridAlarmData(long code, long indexLevel, string name, string projectAlarmCode, string actionCode)
    {
        Code = code;
        IndexLevel = indexLevel;
        Name = name;
        ProjectAlarmCode = projectAlarmCode;
        ActionCode = actionCode;
    }

    public void AddData(string attribute, string value)
    {
        Data.Add(new KeyValuePair<string, string>(attribute, value));
    }
}
/// <inheritdoc cref="ISensGridAlertsController"/>
public class SensGridAlertsController : ISensGridAlertsController, IDisposable
{
    public readonly ISensGridModels Models;
    public readonly ISensGridAlertsEventSignalR AlertsSignalR;
    public readonly IStreamObjectFollower Follower;
    public readonly IStreamTimeline StreamTimeline;

    /// <inheritdoc />
    public EventfulDictionary<long, List<LorsaniaSensGridAlert>> AllAlerts { get; }
        = new EventfulDictionary<long, List<LorsaniaSensGridAlert>>();

    /// <inheritdoc />
    public EventfulDictionary<long, List<LorsaniaSensGridAlert>> ActiveAlerts { get; }
        = new EventfulDictionary<long, List<LorsaniaSensGridAlert>>();
    
    /// <summary> A dictionary mapping project IDs to sets of active stream objects for each project</summary>
    private readonly Dictionary<long, HashSet<StreamObject>> _activeInstrumentsByProject = new();

    public SensGridAlertsController(
        ISensGridModels models, 
        ISensGridAlertsEventSignalR signalR, 
        IStreamObjectFollower follower,
        IStreamTimeline streamTimeline)
    {
        Models = models;
        AlertsSignalR = signalR;
        Follower = follower;
        StreamTimeline = streamTimeline;
        // Every handler attached here is detached in Dispose; the collected alert data is not
        // cleared there.
        AlertsSignalR.OnNewAlertReceived += OnNewAlertReceivedDelayed;
        Models.ActiveProjects.AddEvents(OnActiveProjectAdded, OnActiveProjectRemoved);
        Models.ActiveObjects.AddEvents(OnActiveInstrumentAdded, OnActiveInstrumentRemoved);
    }
    
    /// <inheritdoc />
    public void Dispose()
    {
        AlertsSignalR.OnNewAlertReceived -= OnNewAlertReceivedDelayed;
        Models.ActiveProjects.RemoveEvents(OnActiveProjectAdded, OnActiveProjectRemoved);
        Models.ActiveObjects.RemoveEvents(OnActiveInstrumentAdded, OnActiveInstrumentRemoved);
    }

    /// <summary>
    /// Triggered when a new active project is added.
    /// </summary>
    /// <param name="project">The added project.</param>
    private void OnActiveProjectAdded(LorsaniaSensGridProject project)
    {
        // Adding a project keeps any instrument set already stored for it, so instruments added
        // before the project stay tracked.
        _activeInstrumentsByProject.TryAdd(project.Project.PrjId, new HashSet<StreamObject>());

        if (project.AlertsResponses == null || project.AlertsResponses.Data == null)
            return;
        
        // Loaded alerts go into AllAlerts and are joined to instruments already active; others are
        // joined when those instruments become active.
        foreach (var alert in project.AlertsResponses.Data)
            TryAddToActiveAlertsIfInstrumentActive(AddAlertForProject(alert, project.Project.PrjId, project), project.Project.PrjId);
    }

    /// <summary>
    /// Triggered when an active project is removed.
    /// </summary>
    /// <param name="project">The removed project.</param>
    private void OnActiveProjectRemoved(LorsaniaSensGridProject project)
    {
        // Removing the project drops its instrument set and both alert lists; adding it again
        // reloads its alerts from the project's responses.
        var projectId = project.Project.PrjId;
        _activeInstrumentsByProject.Remove(projectId);
        AllAlerts.Remove(projectId);
        ActiveAlerts.Remove(projectId); 
    }
    
    private LorsaniaSensGridAlert AddAlertForProject(AlertDatum alertDatum, long projectId, LorsaniaSensGridProject project)
    {
        // The alert type is matched by its project alert type ID and handed to the new alert
        // together with the raw datum.
        var type = project.AlertTypes.Find(x => x.PrjAlertTypeId == alertDatum.PrjAlertTypeId);
        var newAlert = new LorsaniaSensGridAlert(alertDatum, type);
            
        // A project's list is created on its first alert, and alerts are always appended, so the
        // same datum received twice gives two entries.
        if (!AllAlerts.ContainsKey(projectId))
            AllAlerts[projectId] = new List<LorsaniaSensGridAlert>();
            
        AllAlerts[projectId].Add(newAlert);

        return newAlert;
    }
    
    private void OnNewAlertReceivedDelayed(AlertDatum alertDatum, LorsaniaSensGridProject project)
    {
        // The hub callback only queues the work; DelayCall.AddUnique runs OnNewAlertReceived later
        // instead of inside the connection callback.
        DelayCall.AddUnique(() => OnNewAlertReceived(alertDatum, project));
    }
    
    private void OnNewAlertReceived(AlertDatum alertDatum, LorsaniaSensGridProject project)
    {
        var newAlert = AddAlertForProject(alertDatum, project.Project.PrjId, project);
        // A toast appears only when the alert's instrument is active; otherwise the alert waits in
        // AllAlerts until OnActiveInstrumentAdded binds it.
        if (TryAddToActiveAlertsIfInstrumentActive(newAlert, project.Project.PrjId))
        {
            Toast.AddInfoToast("New Alert: " + newAlert.Name + " : " + newAlert.Code, () =>
            {
                // The View action switches the timeline to live mode when it is not live. Only a
                // press while already live focuses the follower on the instrument and the alert
                // time.
                if (!StreamTimeline.IsLive.Value)
                {
                    StreamTimeline.EnableLiveMode();
                } 
                else
                {
                    Follower.FocusObjectAndTime(newAlert.StreamObject, newAlert.Date);
                }
            }, "View",Toast.ToastDuration.Long);
        }
           
    }

    private bool TryAddToActiveAlertsIfInstrumentActive(LorsaniaSensGridAlert alert, long projectId)
    {
        // Stops at the first active stream object with the alert's instrument ID, so one alert
        // binds to at most one object. Returns false when the project has no instrument set or no
        // object matches.
        if (_activeInstrumentsByProject.TryGetValue(projectId, out var instruments))
        {
            foreach (var streamObject in instruments)
            {
                if (streamObject.InstrumentId == alert.InstrumentId)
                {
                    AddAlertForInstrument(alert, streamObject);

                    ActiveAlerts.InvokeCollectionModified();

                    return true;
                }
            }
        }
        return false;
    }
    

    private void OnActiveInstrumentAdded(StreamObject streamObject)
    {
        var projectId = streamObject.ProjectId;

        // TryAdd keeps an existing set, so a project's instruments can arrive before or after the
        // project itself.
        _activeInstrumentsByProject.TryAdd(projectId, new HashSet<StreamObject>());
        _activeInstrumentsByProject[projectId].Add(streamObject);

        // Every stored alert of the project with this instrument ID is bound, and each binding
        // raises its own notification, e.g. three matching alerts raise three.
        if (AllAlerts.TryGetValue(projectId, out var alertSource))
        {
            foreach (var sensGridAlert in alertSource)
            {
                if (sensGridAlert.InstrumentId == streamObject.InstrumentId)
                {
                    AddAlertForInstrument(sensGridAlert, streamObject);
                    ActiveAlerts.InvokeCollectionModified();
                }
            }
        }
    }
    
    private void OnActiveInstrumentRemoved(StreamObject streamObject)
    {
        var projectId = streamObject.ProjectId;
        
        if (_activeInstrumentsByProject.TryGetValue(projectId, out var instruments)) 
            instruments.Remove(streamObject);

        // Alerts are matched by reference to this exact stream object, not by instrument ID. They
        // are collected first so the project's list is not changed while it is enumerated.
        if (ActiveAlerts.TryGetValue(projectId, out var activeAlerts))
        {
            using var listToRemove = PooledList<LorsaniaSensGridAlert>.Acquire();
            foreach (var alert in activeAlerts)
            {
                if (ReferenceEquals(alert.StreamObject, streamObject)) 
                {
                    // Clearing both links marks the alert as unbound; it stays in AllAlerts and is
                    // bound again when an instrument with its ID becomes active.
                    alert.StreamObject = null;
                    alert.DatumAlert = null;
                    listToRemove.Add(alert);
                }
            }

            // One notification covers the whole removal, and none is raised when nothing was
            // removed.
            var hasChanges = false;
            foreach (var alert in listToRemove)
                hasChanges |= activeAlerts.Remove(alert);

            if (hasChanges)
                ActiveAlerts.InvokeCollectionModified();
        }
    }
    
    private void AddAlertForInstrument(LorsaniaSensGridAlert alert, StreamObject streamObject)
    {
        // The instrument datum carries the alert's trigger time and color, and the alert keeps
        // references to both the datum and the stream object.
        var alertDatum = new LorsaniaSensGridInstrument.StaticAlertDatum(alert.Alert.TriggeredOn.DateTime,
            alert, alert.Color);

        alert.DatumAlert = alertDatum;
        alert.StreamObject = streamObject;

        streamObject.Item.Alerts.AddIfNew(alertDatum);

        // The datum is inserted into the instrument's data only in live mode or when the alert
        // date lies strictly inside the device data range, e.g. with a range of 10:00 to 11:00, an
        // alert at 10:30 is inserted and one at exactly 11:00 is not.
        if (StreamTimeline.IsLive ||
            (alert.Date > StreamTimeline.DeviceDataRange.Value.DeviceTimeStart &&
             alert.Date < StreamTimeline.DeviceDataRange.Value.DeviceTimeEnd))
        {
            streamObject.Item.InsertDatum(alertDatum);
        }

        var projectId = streamObject.ProjectId;
        // The project's list is created on first use and the alert is appended; callers raise the
        // change notification afterwards.
        if (!ActiveAlerts.ContainsKey(projectId))
            ActiveAlerts[projectId] = new List<LorsaniaSensGridAlert>();
            
        ActiveAlerts[projectId].Add(alert);

    }
}
