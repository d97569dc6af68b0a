/*
 * Keeps the device models in step with the SensGrid projects and with the stream timeline. When
 * the feature can be read, the constructor hooks project and object activation and timeline range
 * changes. It then loads every project and the icons and starts a loop that pulls new readings for
 * active objects every minute while the timeline is live. Activating a project creates one
 * StreamObject per instrument; activating an object pulls its data for the current range, and
 * deactivating clears it. A range change either pulls each active object's data again or trims it.
 * Each periodic loop is stopped by setting its own Reference<bool> to false, and _isRunning stops
 * everything after Dispose.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

public class StreamObjectDataController : IDisposable, IStreamObjectDataController
{
    private Feature Feature { get { return Features.LiveAsBuilt; }}

    public readonly ISensGridAPI Api;
    public readonly ISensGridModels Models;
    public readonly ICoroutineRunner Coroutines;
    public readonly IProjectController ProjectController;
    public readonly IStreamTimeline StreamTimeline;
    public readonly ISensGridAlertsController AlertsController;

    /// <summary>
    /// Set true only after the events are hooked and false in Dispose. Async continuations check it
    /// so they stop touching the models after disposal.
    /// </summary>
    private bool _isRunning;
    /// <summary>
    /// 60 * 1000 = 60000 ms, one minute between pulls.
    /// </summary>
    private const int UpdatePeriodMilliseconds = 60 * 1000;
    /// <summary>
    /// Each loop holds its own Reference. Setting its value to false stops only that loop, and
    /// storing a new Reference here does not revive an old one.
    /// </summary>
    private Reference<bool> _lastUpdateSignal;

    public StreamObjectDataController(ISensGridAPI api, ISensGridModels models, ICoroutineRunner coroutines, IProjectController projectController, IStreamTimeline streamTimeline, ISensGridAlertsController alertsController)
    {
        Api = api;
        Models = models;
        Coroutines = coroutines;
        ProjectController = projectController;
        StreamTimeline = streamTimeline;
        AlertsController = alertsController;
        
        // Without read access nothing is hooked or pulled. Dispose has its own early return based
        // on the feature level.
        if (Feature.CanRead == false)
        {
            return;
        }

        Models.ActiveProjects.AddEvents(OnProjectActivated, OnProjectDeactivated);
        Models.ActiveObjects.AddEvents(OnObjectActivated, OnObjectDeactivated);

        StreamTimeline.DeviceDataRange.OnValueChangedFromTo += PullAllInstruments;
        
        _isRunning = true;
        // An async void call: it returns at its first await, and the constructor does not wait for
        // the projects to load.
        GetProjectsThenStartUpdates();
    }

    public void Dispose()
    {
        if (Feature.Level < FeatureLevel.Read)
        {
            return;
        }

        // Cleared first so that awaits finishing later see the controller as stopped.
        _isRunning = false;
        if (_lastUpdateSignal != null)
        {
            _lastUpdateSignal.value = false;
        }

        Models.ActiveProjects.RemoveEvents(OnProjectActivated, OnProjectDeactivated);
        Models.ActiveObjects.RemoveEvents(OnObjectActivated, OnObjectDeactivated);

        StreamTimeline.DeviceDataRange.OnValueChangedFromTo -= PullAllInstruments;
    }
    
    private async void PullAllInstruments(DeviceDataRange oldRange, DeviceDataRange newRange)
    {
        // PullingAllInstruments is reset on both exits, this early one and the one at the end, but
        // this method never sets it to true.
        if (Models.ActiveObjects.IsNullOrEmpty() || _isRunning == false)
        {
            StreamTimeline.PullingAllInstruments.Value = false;
            return;
        }
        
        // Device-local bounds are turned into UTC with each range's own zone, so ranges in
        // different zones compare correctly. For example, 10:00 at UTC+2 becomes 08:00 UTC.
        DateTime oldStartUtc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(oldRange.DeviceTimeStart, DateTimeKind.Unspecified), oldRange.DeviceTimeZone);
        DateTime oldEndUtc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(oldRange.DeviceTimeEnd, DateTimeKind.Unspecified), oldRange.DeviceTimeZone);
        DateTime newStartUtc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(newRange.DeviceTimeStart, DateTimeKind.Unspecified), newRange.DeviceTimeZone);
        DateTime newEndUtc = TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(newRange.DeviceTimeEnd, DateTimeKind.Unspecified), newRange.DeviceTimeZone);

        // Data is pulled again only when the new range reaches past the old one on either side.
        // With old 08:00–12:00, a new 09:00–11:00 is trimmed, while 07:00–11:00 is pulled again.
        bool needsRePull = newStartUtc < oldStartUtc || newEndUtc > oldEndUtc;
        
        foreach (StreamObject streamedObject in Models.ActiveObjects)
        {
            EventfulList<LorsaniaSensGridInstrument.Datum> itemData = streamedObject.Item.Data;
            
            streamedObject.Item.UpdateAlertsToNewTimeZone(newRange.DeviceTimeZone);
            
            // An object with no data is always pulled, even when the range only shrank.
            if (itemData.Count == 0 | needsRePull)
            {
                itemData.Clear();
                await streamedObject.Item.Pull(newRange.DeviceTimeStart, newRange.DeviceTimeEnd);

                foreach (LorsaniaSensGridInstrument.DatumAlert alert in streamedObject.Item.Alerts)
                {
                    // After a pull, only alerts strictly inside the range are inserted; an alert
                    // exactly at the start or end is left out.
                    if (alert.Timestamp > newRange.DeviceTimeStart && alert.Timestamp < newRange.DeviceTimeEnd)
                    {
                        streamedObject.Item.InsertDatum(alert);
                    }
                }
            }
            else
            {
                // This runs before the searches below, which compare timestamps with the new
                // range's device-time bounds.
                streamedObject.Item.UpdateDataToNewTimeZone(newRange.DeviceTimeZone);
                
                // Find first data index within the date range
                int left = 0;
                int right = itemData.Count - 1;
                int firstIndex = itemData.Count;

                // A lower-bound binary search that needs Data sorted by Timestamp. With timestamps
                // [1,3,5,7] and start 4, left ends at 2, so two items lie before the range.
                while (left <= right)
                {
                    int mid = left + (right - left) / 2;

                    if (itemData[mid].Timestamp < newRange.DeviceTimeStart)
                        left = mid + 1;
                    else
                        right = mid - 1;
                }
                
                firstIndex = left;
                
                left = 0;
                right = itemData.Count - 1;
                int lastIndex = -1;

                // An upper-bound search with an inclusive end. With [1,3,5,7] and end 6, right
                // ends at 2, the last index kept.
                while (left <= right)
                {
                    int mid = left + (right - left) / 2;

                    if (itemData[mid].Timestamp <= newRange.DeviceTimeEnd)
                        left = mid + 1;
                    else
                        right = mid - 1;
                }

                lastIndex = right;

                // Data is trimmed only when some item falls outside the range; when everything
                // fits, nothing is removed.
                if (lastIndex - firstIndex + 1 != itemData.Count || firstIndex != 0)
                {
                    // The tail is removed from the back first so lower indices stay valid, then
                    // the head is removed by taking index 0 firstIndex times. For [1,3,5,7] with
                    // range 4–6, this leaves [5].
                    for (int i = itemData.Count - 1; i > lastIndex; i--)
                    {
                        itemData.RemoveAt(i);
                    }
                    
                    for (int i = 0; i < firstIndex; i++)
                    {
                        itemData.RemoveAt(0);
                    }
                }
            }
            
        }
        
        // Reached only after every active object was handled in turn, with each pull awaited.
        StreamTimeline.PullingAllInstruments.Value = false;
        Models.ActiveObjects.InvokeCollectionModified();
        Models.FilteredObjects.InvokeCollectionModified();
    }

    private void OnProjectActivated(LorsaniaSensGridProject lorsaniaProject)
    {
        lorsaniaProject.LorsaniaInstruments.AddEvents(OnInstrumentAdded, OnInstrumentRemoved);
        foreach (LorsaniaSensGridInstrument lorsaniaInstrument in lorsaniaProject.LorsaniaInstruments)
        {
            OnInstrumentAdded(lorsaniaInstrument);
        }
        
        // A new loop starts only when no signal is marked running, so activating several projects
        // does not stack loops.
        if (_lastUpdateSignal == null || _lastUpdateSignal.value == false)
        {
            StartPullingPeriodically();
        }
    }
    
    private void OnProjectDeactivated(LorsaniaSensGridProject lorsaniaProject)
    {
        lorsaniaProject.LorsaniaInstruments.RemoveEvents(OnInstrumentAdded, OnInstrumentRemoved);
        Models.ActiveObjects.RemoveWhere(x => x.Item.Project == lorsaniaProject);
        Models.Objects.RemoveWhere(x => x.Item.Project == lorsaniaProject);

        // When the last active project goes, the periodic loop is signalled to stop.
        if (Models.ActiveProjects.IsNullOrEmpty())
        {
            StopPullingPeriodically();
        }
    }

    private void OnInstrumentAdded(LorsaniaSensGridInstrument lorsaniaInstrument)
    {
        StreamObject streamObject = new StreamObject(lorsaniaInstrument);
        Models.Objects.Add(streamObject);
    }
    
    private void OnInstrumentRemoved(LorsaniaSensGridInstrument lorsaniaInstrument)
    {
        // Objects are matched by their instrument, not by StreamObject identity.
        Models.ActiveObjects.RemoveWhere(x => x.Item == lorsaniaInstrument);
        Models.Objects.RemoveWhere(x => x.Item == lorsaniaInstrument);
    }

    private async void OnObjectActivated(StreamObject streamedObject)
    {
        // In live mode the end is DateTime.UtcNow; otherwise it is the range's device-time end.
        // The start is always the range's device-time start.
        DateTime endTime = StreamTimeline.IsLive.Value ? DateTime.UtcNow : StreamTimeline.DeviceDataRange.Value.DeviceTimeEnd ;
        await streamedObject.Item.Pull(StreamTimeline.DeviceDataRange.Value.DeviceTimeStart, endTime);
        // The controller may have been disposed during the await; then no change is announced,
        // though the pulled data stays in the item.
        if (_isRunning == false)
        {
            return;
        }
        
        Models.ActiveObjects.InvokeCollectionModified();
        Models.FilteredObjects.InvokeCollectionModified();
    }

    private void OnObjectDeactivated(StreamObject streamedObject)
    {
        streamedObject.Clear();
    }

    public async void GetProjectsThenStartUpdates()
    {
        // Any running loop is stopped before the project lists are cleared and loaded again.
        if (_lastUpdateSignal != null)
        {
            _lastUpdateSignal.value = false;
        }
        
        Models.ActiveProjects.Clear();
        Models.Projects.Clear();

        SensGrid.Project[] projects = await Api.GetGlobal<SensGrid.Project[]>("Projects", SensGridAPI.Projects);
        // With no projects, the method returns without starting a loop, so no periodic pull runs
        // until a project activation starts one.
        if (projects.IsNullOrEmpty())
        {
            return;
        }

        SensGrid.InstrumentTypeIcon[] icons = await Api.GetGlobal<SensGrid.InstrumentTypeIcon[]>("Icons", SensGridAPI.Icons);

        foreach (SensGrid.Project project in projects)
        {
            LorsaniaSensGridProject lorsaniaProject = new LorsaniaSensGridProject(Api, StreamTimeline, project, icons);
            Models.Projects.Add(lorsaniaProject);
        }

        _lastUpdateSignal = new Reference<bool>(true);
        PullActiveObjectsPeriodically(_lastUpdateSignal);
    }

    private void StartPullingPeriodically()
    {
        _lastUpdateSignal = new Reference<bool>(true);
        PullActiveObjectsPeriodically(_lastUpdateSignal);
    }

    private void StopPullingPeriodically()
    {
        if (_lastUpdateSignal != null)
        {
            _lastUpdateSignal.value = false;
        }
    }

    private async void PullActiveObjectsPeriodically(Reference<bool> signal)
    {
        // The first pull comes only after a full period has passed.
        await Task.Delay(UpdatePeriodMilliseconds);
        
        // The signal is checked only between passes, so a pass already under way finishes its
        // pulls after a stop.
        while (_isRunning && signal.value == true)
        {
            // When not live, the loop just waits another period and checks again.
            if (StreamTimeline.IsLive.Value == false)
            {
                await Task.Delay(UpdatePeriodMilliseconds);
                continue;
            }

            foreach (StreamObject streamedObject in Models.ActiveObjects)
            {
                await streamedObject.Item.Pull(1, null);
            }

            Models.ActiveObjects.InvokeCollectionModified();
            await Task.Delay(UpdatePeriodMilliseconds);
        }
    }
}
