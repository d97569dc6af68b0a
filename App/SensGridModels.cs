/*
 * Keeps the sensor-grid projects and their streamed instruments in observable collections and
 * tracks which of them are active and which pass the timeline filter. Activation reports from the
 * data controller reach the models through the nested Controller, which also handles projects or
 * instruments added before or after their activation data. Each instrument pulls rows from the
 * API, turns each row into a Datum with a timestamp in the device time zone and a position, works
 * out alarm colours and alarm data, and keeps its Data list sorted by timestamp.
 */
using arcgis = Esri.GameEngine.Geometry;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Lorsania;
using System.Threading.Tasks;
using UnityEngine;
using TimeZoneConverter;
using SensGrid;

/// <summary>
/// Changes to the active objects, the search filter, solo mode or the selection all lead to
/// FilterItems, which rebuilds FilteredObjects from ActiveObjects.
/// </summary>
public class SensGridModels : ISensGridModels, IDisposable
{
    public ILaBDataController DataController { get; }
    public IStreamTimelineFilter StreamTimelineFilter { get; }
    public IStreamedObjectSelection StreamedObjectSelection { get; }
    
    /// <summary>
    /// Projects and Objects hold every loaded item; ActiveProjects and ActiveObjects hold the
    /// subset the data controller reports as active, and FilteredObjects is derived from
    /// ActiveObjects.
    /// </summary>
    public EventfulList<LorsaniaSensGridProject> Projects { get; } = new EventfulList<LorsaniaSensGridProject>();
    public EventfulHashSet<LorsaniaSensGridProject> ActiveProjects { get; } = new EventfulHashSet<LorsaniaSensGridProject>();
    public EventfulList<StreamObject> Objects { get; } = new EventfulList<StreamObject>();
    public EventfulHashSet<StreamObject> ActiveObjects { get; } = new EventfulHashSet<StreamObject>();
    public EventfulHashSet<StreamObject> FilteredObjects { get; } = new EventfulHashSet<StreamObject>();

    

    public SensGridModels(
        ILaBDataController dataController, 
        IStreamTimelineFilter filter,
        IStreamedObjectSelection streamedObjectSelection)
    {
        DataController = dataController;
        StreamTimelineFilter = filter;
        StreamedObjectSelection = streamedObjectSelection;

        // These handlers must match the ones removed in Dispose; a handler left subscribed keeps
        // refiltering after disposal.
        ActiveObjects.OnCollectionModified += FilterItems;
        StreamTimelineFilter.SearchFilter.OnValueChanged += FilterItems;
        StreamTimelineFilter.SoloMode.OnValueChanged += FilterItems;
        StreamedObjectSelection.OnCollectionModified += OnSelectionChanged;

        // Runs once here so FilteredObjects reflects whatever is already active before any event
        // fires.
        FilterItems();
    }

    public void Dispose()
    {
        // Removes exactly the four handlers added in the constructor.
        ActiveObjects.OnCollectionModified -= FilterItems;
        StreamTimelineFilter.SearchFilter.OnValueChanged -= FilterItems;
        StreamTimelineFilter.SoloMode.OnValueChanged -= FilterItems;
        StreamedObjectSelection.OnCollectionModified -= OnSelectionChanged;
    }

    /// <summary>
    /// The selection only affects filtering in solo mode, so outside it a selection change causes
    /// no refilter.
    /// </summary>
    void OnSelectionChanged()
    {
        if (StreamTimelineFilter.SoloMode.Value)
        {
            FilterItems();
        }
    }

    /// <summary>
    /// In solo mode the loop ends at the first active object that is also selected, so the set
    /// holds at most one object; otherwise an object is dropped only when it matches neither the
    /// search text on its display name nor its search tags.
    /// </summary>
    void FilterItems()
    {
        var filteredItems = new List<StreamObject>();

        foreach(var item in ActiveObjects)
        {
            if(StreamTimelineFilter.SoloMode.Value)
            {
                if(StreamedObjectSelection.Contains(item))
                {
                    filteredItems.Add(item);
                    break;   
                }
            }
            else if(!StreamTimelineFilter.SearchFilter.Value.Allows(item.DisplayName, true) &&
                    !StreamTimelineFilter.SearchFilter.Value.AllowsSearchTags(item))
            {
                // Reached only when both the name match and the tag match fail; passing either one
                // keeps the object.
                continue;
            }
            else
            {
                filteredItems.Add(item);    
            }
        }

        // Replaces the whole contents rather than adding to them, so objects that no longer pass
        // are removed.
        FilteredObjects.SetContents(filteredItems, false);
    }

    /// <summary>
    /// Only forwards the request to the data controller; the models change only when HandleActive
    /// runs with the resulting project data.
    /// </summary>
    public void SetActive(LorsaniaSensGridProject project, bool isActive)
    {
        DataController.SetProjectActive(project.Project.TenantId, project.Project.PrjId, isActive);
    }

    /// <summary>
    /// Instruments are keyed by tenant, project and project-instrument id, the same three values
    /// HandleActive matches on.
    /// </summary>
    public void SetActive(StreamObject streamedObject, bool isActive)
    {
        DataController.SetInstrumentActive(streamedObject.Item.Instrument.TenantId, streamedObject.Item.Instrument.PrjId, streamedObject.Item.Instrument.PrjInstruId, isActive);
    }

    /// <summary>
    /// Sets the Active flag first, then for activation awaits the project's pull before adding it
    /// to ActiveProjects; a deactivation skips the pull and removes the project straight away.
    /// </summary>
    public async void HandleActive(LaBProjectData data)
    {
        // Projects can be loaded before they are ready, wait for collection then process
        var index = Projects.FindIndex(x => x.Project.TenantId == data.TenantId && x.Project.PrjId == data.ProjectId);

        // Data for a project not yet in Projects is ignored here; the Controller's OnProjectAdded
        // replays it once the project appears.
        if(index < 0)
        {
            return;
        }

        var isActive = data.IsActive;
        var project = Projects[index];

        project.Active.Value = isActive;

        if(isActive)
        {
            await project.Pull();

            // The project may have been deactivated while its pull was in progress
            if(!project.Active.Value)
            {
                // A later deactivation has already set Active to false and removed the project, so
                // adding it now would leave an inactive project in ActiveProjects.
                return;
            }
        }

        // Adding pulled active data to collection triggers filter, hence why we updated the models
        ActiveProjects.AddOrRemove(isActive, project);
    }

    /// <summary>
    /// Unlike the project overload this runs without awaiting, so the instrument joins or leaves
    /// ActiveObjects at once and the filter reruns through its OnCollectionModified handler.
    /// </summary>
    public void HandleActive(LaBInstrumentData data)
    {
        // Projects and instruments can be loaded before they are ready, wait for collection then process
        var index = Objects.FindIndex(x => 
            x.Item.Instrument.TenantId == data.TenantId && x.Item.Instrument.PrjId == data.ProjectId && x.Item.Instrument.PrjInstruId == data.InstrumentId);
        
        if(index < 0)
        {
            return;
        }

        var isActive = data.IsActive;
        var item = Objects[index];

        item.Active.Value = isActive;

        ActiveObjects.AddOrRemove(isActive, item);
    }

    /// <summary>
    /// Connects data-controller activation events to the models and covers both load orders: data
    /// arriving before its item is replayed from the id dictionaries when the item is added, and
    /// data arriving after it is handled through the events.
    /// </summary>
    public class Controller : IDisposable
    {
        public readonly SensGridModels Models;
        public readonly ILaBDataController DataController;

        public Controller(
            SensGridModels models,
            ILaBDataController dataController)
        {
            Models = models;
            DataController = dataController;
           
            Models.Projects.OnItemAdded += OnProjectAdded;
            Models.Objects.OnItemAdded += OnObjectAdded;

            DataController.OnProjectActive += HandleLaBProject;
            DataController.OnInstrumentActive += HandleLaBInstrument;

            // Catches up on activation data the controller already held before these subscriptions
            // existed.
            HandleLoadedProjectAndInstrumentData();
        }

        public void Dispose()
        {
            Models.Projects.OnItemAdded -= OnProjectAdded;
            Models.Objects.OnItemAdded -= OnObjectAdded;

            DataController.OnProjectActive -= HandleLaBProject;
            DataController.OnInstrumentActive -= HandleLaBInstrument;
        }

        void HandleLoadedProjectAndInstrumentData()
        {
            foreach (var item in DataController.IdToProjectData.Values)
            {
                HandleLaBProject(item);
            }

            foreach (var item in DataController.IdToInstrumentData.Values)
            {
                HandleLaBInstrument(item);
            }
        }

        void HandleLaBProject(LaBProjectData data)
        {
            Models.HandleActive(data);
        }

        void HandleLaBInstrument(LaBInstrumentData data)
        {
            Models.HandleActive(data);
        }

        /// <summary>
        /// The lookup key is built from the same ids the data controller uses in IdToProjectData;
        /// no entry means no activation data yet, and the project waits for the OnProjectActive
        /// event.
        /// </summary>
        void OnProjectAdded(LorsaniaSensGridProject item)
        {
            //  Sometimes we load projects before the LaB data, check id and load
             var id = LaBProjectData.ObjectIdFor(item.Project.TenantId, item.Project.PrjId);

            if(DataController.IdToProjectData.TryGetValue(id, out var data))
            {
                Models.HandleActive(data);
            }

        }

        /// <summary>
        /// Same replay as OnProjectAdded, keyed on the three instrument ids.
        /// </summary>
        void OnObjectAdded(StreamObject item)
        {
            var id = LaBInstrumentData.ObjectIdFor(item.Item.Instrument.TenantId, item.Item.Instrument.PrjId, item.Item.Instrument.PrjInstruId);

            if(DataController.IdToInstrumentData.TryGetValue(id, out var data))
            {
                Models.HandleActive(data);
            }
        }
    }
}

/// <summary>
/// Wraps one API instrument with its type, icon and model references, a fallback position, its
/// visible columns and a timestamp-sorted list of parsed data rows.
/// </summary>
public class LorsaniaSensGridInstrument
{
    public readonly ISensGridAPI API;
    public readonly IStreamTimeline StreamTimeline;

    public readonly LorsaniaSensGridProject Project;
    public readonly Instrument Instrument;
    public readonly InstrumentType InstrumentType;
    public readonly InstrumentTypeIcon InstrumentTypeIcon;
    public readonly InstrumentTypeIcon InstrumentTypeModel;

    public readonly EventfulList<DatumAlert> Alerts = new EventfulList<DatumAlert>();

    public readonly EventfulList<Datum> Data = new EventfulList<Datum>();

    // We can't guarantee that a instrument has a valid lat long value, keep the last known value
    public double FallbackLatitude { get; private set; } = 0;
    /// <summary>
    /// These stay 0 when no enrolment supplies them, and Datum.TryCreate treats all three being 0
    /// as having no fallback position.
    /// </summary>
    public double FallbackLongitude { get; private set; } = 0;
    public double FallbackAltitude { get; private set; } = 0; 

    // Display name, raw column name
    // note: order is important, use a dictionary
    public readonly Dictionary<string, string> VisibleColumns = new Dictionary<string, string>();

    /// <summary>
    /// Listeners are told about a value through OnValueChanged, which LoadIcon and LoadModel raise
    /// even when nothing new is loaded.
    /// </summary>
    public EventfulValue<Sprite> Icon = new EventfulValue<Sprite>();
    public EventfulValue<GameObject> Model = new EventfulValue<GameObject>();

    public LorsaniaSensGridInstrument(
        ISensGridAPI api,
        IStreamTimeline streamTimeline,
        LorsaniaSensGridProject project,
        Instrument instrument)
    {
        API = api;
        StreamTimeline = streamTimeline;
        
        Project = project;
        Instrument = instrument;

        // List.Find returns null when no type matches, and that null is then passed to GetIcon and
        // GetModel.
        InstrumentType = project.InstrumentTypes.Find(x => x.PrjInsTypeId == instrument.PrjInsTypeId);
        InstrumentTypeIcon = project.GetIcon(Instrument, InstrumentType);
        InstrumentTypeModel = project.GetModel(Instrument, InstrumentType);
        SetFallbackLatLong();
    }

    /// <summary>
    /// Takes the first enrolment entry that is a JObject, reading northing as latitude, easting as
    /// longitude and level as altitude, with 0 for any missing key; later entries are ignored.
    /// </summary>
    void SetFallbackLatLong()
    {
        if (Instrument.InstruEnrls != null && Instrument.InstruEnrls.Length > 0)
        {
            foreach (var item in Instrument.InstruEnrls)
            {
                if (item is JObject jitem)
                {
                    //            {"northing": 2.1, "easting": -27.08333333333, "level": 1.0509223652639272}
                    FallbackLatitude = jitem["northing"]?.ToObject<double>() ?? 0;
                    FallbackLongitude = jitem["easting"]?.ToObject<double>() ?? 0;
                    FallbackAltitude = jitem["level"]?.ToObject<double>() ?? 0;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Asks the instrument-data endpoint for the latest rows by record count or by hours; the other
    /// overload asks for a UTC date range.
    /// </summary>
    public async Task Pull(int? lastNumRecord, int? lastNumHours)
    {
        var data = await API.PostForInstrument<InstrumentData>(
            nameof(SensGridAPI.ProjectInstrumentData),
            SensGridAPI.ProjectInstrumentData,
            Instrument,
            null,
            lastNumRecord,
            lastNumHours
        );

        ParseData(data);
    }

    public async Task Pull(DateTime startDateUTC, DateTime endDateUTC)
    {
        var data = await API.PostForInstrument<InstrumentData>(
            nameof(SensGridAPI.ProjectInstrumentData),
            SensGridAPI.ProjectInstrumentData,
            Instrument,
            null,
            startDateUTC,
            endDateUTC
        );

        ParseData(data);
    }

    /// <summary>
    /// If an icon is already held, or the type has no icon, the change event is raised anyway so a
    /// caller waiting on it still gets the current value.
    /// </summary>
    public async void LoadIcon()
    {
        if(Icon.Value != null || InstrumentTypeIcon == null)
        {
            Icon.InvokeOnValueChanged();
            return;
        }

        var data = await API.LoadIcon(InstrumentTypeIcon);
        Icon.ForceSetValue(data);
    }

    /// <summary>
    /// Same pattern as LoadIcon, for the instrument's 3D model.
    /// </summary>
    public async void LoadModel()
    {
        if(Model.Value != null || InstrumentTypeModel == null)
        {
            Model.InvokeOnValueChanged();
            return;
        }

        var data = await API.LoadModel(InstrumentTypeModel);
        Model.ForceSetValue(data);
    }

    /// <summary>
    /// Rows that Datum.TryCreate rejects are dropped; accepted rows are merged into Data in
    /// timestamp order, and existing entries are kept.
    /// </summary>
    private void ParseData(InstrumentData data)
    {
        if(data == null || data.Data.IsNullOrEmpty())
        {
            return;
        }

        // Rebuilds the column map from this response only, so columns from earlier pulls are not
        // kept.
        GatherVisibleColumns(data);

        for (int i = 0; i < data.Data.Length; i++)
        {
            // The device time zone is read once per row; timestamps are converted to it before
            // insertion.
            if (Datum.TryCreate(data.Data[i],StreamTimeline.DeviceDataRange.Value.DeviceTimeZone, FallbackLatitude, FallbackLongitude, FallbackAltitude, out var datum))
            {
                // Some alarms could be calculated lively (Vertical deviation,..) so we need to calculate them here.
                if (datum.HasAlarms)
                {
                    //  We can sometimes get a custom colour code associated with some or all alarms..
                    GetAlarmData(datum, out datum.AlarmColour, out datum.AlarmData);
                }
                InsertDatum(datum);
            }
        }
    }

    /// <summary>
    /// Keyed by column identifier with the header name as value; Dictionary.Add throws if two
    /// visible columns share an identifier.
    /// </summary>
    void GatherVisibleColumns(InstrumentData data)
    {
        VisibleColumns.Clear();

        foreach (var item in data.Columns)
        {
            if (item.IsVisible)
            {
                VisibleColumns.Add(item.ColumnIdentifier, item.ColumnHeaderName);
            }
        }
    }

    /// <summary>
    /// Scans every alarmLvlSetId- header with a numeric value, looks up the project's alarm type
    /// for that id, and keeps the colour of the type with the lowest AlarmLevelIndex; headers with
    /// no matching type are skipped.
    /// </summary>
    void GetAlarmData(Datum datum, out Color color, out SensGridAlarmData[] alarmData)
    {
        // We need to pick a high priority colour.
        color = Color.white;
        // Starting at long.MaxValue means the first matched type always sets the colour; with
        // indexes 2 then 1 the colour ends as index 1's, and on a tie the earlier header keeps it.
        long lowestLevel = long.MaxValue;

        // One entry per alarm level set id, so several headers sharing an id gather their values
        // into the same SensGridAlarmData.
        var dataTemplate = new Dictionary<long, SensGridAlarmData>();
        // So what we're doing here is searching column names that start with "alarmLvlSetId-" and then search in the file.
        foreach (var alarmheader in datum.RawDatum.Properties())
        {
            // As long as we find the "alarmLvlSetId-" and it has a number as value we know that we have an alarm set.
            if (alarmheader.Name.StartsWith("alarmLvlSetId-", StringComparison.OrdinalIgnoreCase) 
                && alarmheader.Value.Type != JTokenType.Null
                && long.TryParse(alarmheader.Value.ToString(), out var alarmLvlSetId ))
            {
                var alarmType = Project.AlarmTypes.Find(x => x.AlarmLevelSetId == alarmLvlSetId);

                if (alarmType == null)
                {
                    continue;
                }
                else if(alarmType.AlarmLevelIndex < lowestLevel)
                {
                    lowestLevel = alarmType.AlarmLevelIndex;
                    color = LorsaniaSensGridUtilities.GetSensGridColourFromString(alarmType.AlarmColor);
                }

                //  Check if we have previously encountered that alarm code else we'll add it to the
                //  Add it to our data structure.
                if(!dataTemplate.TryGetValue(alarmLvlSetId, out var alarmdata))
                {
                    // Built from the alarm type of the first header seen for this id.
                    alarmdata = new SensGridAlarmData(alarmLvlSetId, alarmType.AlarmLevelIndex, alarmType.AlarmLevelName, alarmType.PrjAlarmCode, alarmType.ActionCode);
                    dataTemplate[alarmLvlSetId] = alarmdata;
                }

                //  Next we extract the name from the "alarmLvlSetId-xxxx" header, the "xxxx" is where the field names are located.
                //  as such..
                string alarmDataTag = alarmheader.Name.Substring("alarmLvlSetId-".Length, alarmheader.Name.Length - "alarmLvlSetId-".Length); ;
                //  Finally we want the default value..
                var result = datum.RawDatum.Property(alarmDataTag);
                // The field named by the header suffix may be absent or null, in which case the
                // alarm entry exists but receives no value from this header.
                if( result == null || result.Value.Type == JTokenType.Null)
                {
                    continue;
                }
                alarmdata.AddData(alarmDataTag, result.Value.ToString());
            }
        }

        // Empty when no header matched an alarm type, even though HasAlarms was true; the colour
        // then stays white.
        alarmData = dataTemplate.Values.ToArray();
    }

    /// <summary>
    /// Inserts before the first entry with a strictly later timestamp, so equal timestamps keep
    /// arrival order; the scan is linear, so each insert costs up to Data.Count comparisons.
    /// </summary>
    public void InsertDatum(Datum lorsaniaDatum)
    {
        if (Data.Count == 0)
        {
            Data.Add(lorsaniaDatum);
            return;
        }

        for (int i = 0; i < Data.Count; i++)
        {
            if (lorsaniaDatum.Timestamp < Data[i].Timestamp)
            {
                Data.Insert(i, lorsaniaDatum);
                return;
            }
        }

        Data.Add(lorsaniaDatum);
    }

    /// <summary>
    /// Searches backwards from the entry just before startIndex; startIndex 0 returns null, and
    /// startIndex must not exceed Data.Count or Data[i] is out of range.
    /// </summary>
    public Datum FindPreviousNonAlertDatum(int startIndex)
    {
        //Start From selected index
        for (int i = startIndex - 1; i >= 0; i--)
        {
            var currentDatum = Data[i];
            if (!(currentDatum is DatumAlert))
            {
                return currentDatum;
            }
        }
        return null;
    }

    /// <summary>
    /// Same backward scan as FindPreviousNonAlertDatum, but returns the nearest earlier DatumAlert
    /// instead.
    /// </summary>
    public DatumAlert FindPreviousAlertDatum(int startIndex)
    {
        for (int i = startIndex - 1; i >= 0; i--)
        {
            if ((Data[i] is DatumAlert currentDatum))
            {
                return currentDatum;
            }
        }
        return null;
    }

    // Added timezone for future use on data
    public void UpdateDataToNewTimeZone(TimeZoneInfo timeZoneInfo)
    {
        // Convert regular data
        foreach (var d in Data)
        {
            // Converts each timestamp in place; ParentTimestamp is left as it was, so
            // RecordedTimeStamp on interpolated data still reports the old value.
            d.Timestamp = TimeZoneInfo.ConvertTime(d.Timestamp, timeZoneInfo);
        }
    }
    // Added timezone for future use on data
    public void UpdateAlertsToNewTimeZone(TimeZoneInfo timeZoneInfo)
    {
        foreach (var d in Alerts)
        {
            d.Timestamp = TimeZoneInfo.ConvertTime(d.Timestamp, timeZoneInfo);
        }
    }

    /// <summary>
    /// One instrument reading: id, timestamp, position and the raw column values, with alarm colour
    /// and data filled in after creation.
    /// </summary>
    public class Datum
    {
        public readonly long Id;
        public DateTime Timestamp; // We use Local times. Note: Default = 00:00:00 1/1/0001 UTC
        public readonly double Latitude;
        public readonly double Longitude;
        public readonly double Altitude;
        /// <summary>
        /// Holds the row after TryCreate has removed the id, time and any parsed latitude and
        /// longitude, so only instrument column values remain.
        /// </summary>
        public readonly JObject RawDatum;
        public readonly bool IsInterpolated;
        public readonly bool HasAlarms;
        public SensGridAlarmData[] AlarmData;

        /// <summary>
        /// Needs dataid and instrumentdatetime, both matched case-insensitively and both parsable;
        /// the time is parsed with the current culture and converted to the given zone.
        /// </summary>
        public static bool TryCreate(JObject datum, TimeZoneInfo timeZoneInfo, double fallbackLatitude, double fallbackLongitude, double fallbackAltitute, out Datum lorsaniaDatum)
        {
            lorsaniaDatum = null;
            bool hasAlarms = HasAlarmData(datum);
            // For example a fallback of (0, 0, 0) counts as none, so a row with no coordinates and
            // no alarms is rejected.
            bool hasFallbackLatitudeLongtitude = fallbackLatitude != 0 || fallbackLongitude != 0 || fallbackAltitute != 0;
            Datum resultDatum;

            //If fails OR there is not at least 1 alarm data or no fallback GPS data available, we won't have enough information to create a datum.
            if (!datum.TryGetValue("dataid", StringComparison.OrdinalIgnoreCase, out var idProp) ||
                !datum.TryGetValue("instrumentdatetime", StringComparison.OrdinalIgnoreCase, out var timestampString) ||
                !long.TryParse(idProp.Value<string>(), out var id) ||
                !DateTime.TryParse(timestampString.Value<string>(), out var timestamp))
            {
                return false;
            }

            //Remove them from the collection so that it only records instrument column data
            idProp.Parent.Remove();
            // Removing the properties changes the caller's JObject, which becomes RawDatum;
            // removal happens only after every required value parsed.
            timestampString.Parent.Remove();

            //------------------------------------------------ Conversions -----------------------
            DateTime dateInLocalTime = TimeZoneInfo.ConvertTime(timestamp, timeZoneInfo);
    
            //------------------------------------------------ Normal Datum -----------------------
    
            // If we don't have lat long data, use the fallback position
            if (
                datum.TryGetValue("latitude", StringComparison.OrdinalIgnoreCase, out var latitudeString) &&
                datum.TryGetValue("longitude", StringComparison.OrdinalIgnoreCase, out var longitudeString) &&
                Double.TryParse(latitudeString.Value<string>(), out var latitude) &&
                Double.TryParse(longitudeString.Value<string>(), out var longitude)
                )
            {
                //Remove them from the collection so that it only records instrument column data
                latitudeString.Parent.Remove();
                longitudeString.Parent.Remove();
                // Row coordinates win over the fallback, but altitude is then set to 0 instead of
                // the fallback altitude.
                resultDatum = new Datum(id, dateInLocalTime, latitude, longitude, 0, datum, hasAlarms);
            }
            else if (hasAlarms || hasFallbackLatitudeLongtitude) //create regardless if there is at least 1 alarm data or no fallback GPS data available
            {

                // Reached when the row has no usable coordinates; unparsable latitude or longitude
                // properties are left in RawDatum.
                resultDatum = new Datum(id, dateInLocalTime, fallbackLatitude, fallbackLongitude, fallbackAltitute, datum, hasAlarms);
            }
            else return false;
            
            lorsaniaDatum = resultDatum;
            return true;
        }

        /// <summary>
        /// Only checks for a non-null value, while GetAlarmData also needs the value to parse as a
        /// number, so a datum can report alarms yet produce no alarm data.
        /// </summary>
        public static bool HasAlarmData(JObject datum)
        {
            foreach (var alarmheader in datum.Properties())
            {
                // As long as we find the "alarmLvlSetId-" and it has a number as value we know that we have an alarm set.
                if (alarmheader.Name.StartsWith("alarmLvlSetId-", StringComparison.OrdinalIgnoreCase) 
                    && alarmheader.Value.Type != JTokenType.Null)
                {
                    return true;
                }
            }
            return false;
        }
        // If this is an interpolated datum - this points to the original parent datum that initiates the datum+
        public DateTime ParentTimestamp;
        /// <summary>
        /// ParentTimestamp is set only by the interpolating constructor; when it is still the
        /// default value, the datum's own Timestamp is reported.
        /// </summary>
        public DateTime RecordedTimeStamp
        {
            get { return ParentTimestamp == default ? Timestamp : ParentTimestamp; }
        }

        /// <summary>
        /// Longitude is x and latitude is y in WGS84; a new point is built on every read.
        /// </summary>
        public arcgis.ArcGISPoint PositionArcGis =>
            new arcgis.ArcGISPoint(Longitude, Latitude, Altitude, arcgis.ArcGISSpatialReference.WGS84());

        public Color AlarmColour = Color.white;

        public Datum(DateTime timestamp)
        {
            Timestamp = timestamp;
        }

        public Datum(DateTime timestamp, double latitude, double longitude) : this(timestamp)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Datum(long id, DateTime timestamp, double latitude, double longitude, double altitude, JObject datum, bool hasAlarms) : this(timestamp, latitude, longitude)
        {
            Id = id;
            Altitude = altitude;
            RawDatum = datum;
            HasAlarms = hasAlarms;
        }

        /// <summary>
        /// The only constructor that sets IsInterpolated, copying the parent's alarm colour and
        /// data and recording its timestamp.
        /// </summary>
        public Datum(
            long id, 
            DateTime timeStamp, 
            double latitude, 
            double longitude,
            double altitude, 
            JObject Datum, 
            bool hasAlarms, 
            Color alarmColor, 
            SensGridAlarmData[] alarmData, 
            DateTime parentTimestamp) :
                this(id, timeStamp, latitude, longitude, altitude, Datum, hasAlarms)
        {
            ParentTimestamp = parentTimestamp;
            IsInterpolated = true;
            AlarmColour = alarmColor;
            AlarmData = alarmData;
        }
    }

    /// <summary>
    /// An alert placed in the same timeline as data; the Find methods above tell the two apart by
    /// type.
    /// </summary>
    public class DatumAlert : Datum
    {
        public readonly Color Color;
        public readonly LorsaniaSensGridAlert Alert;
        public bool IsSelected;

        public DatumAlert(DateTime timestamp, LorsaniaSensGridAlert alert, Color color) : base(timestamp)
        {
            Alert = alert;
            Color = color;
        }

        public DatumAlert(DateTime timestamp, double latitude, double longitude, LorsaniaSensGridAlert alert, Color color) : base(timestamp, latitude, longitude)
        {
            Alert = alert;
            Color = color;
        }
    }

    /// <summary>
    /// Built without coordinates, so its position stays at latitude and longitude 0.
    /// </summary>
    public class StaticAlertDatum : DatumAlert
    {
        public StaticAlertDatum(DateTime timestamp, LorsaniaSensGridAlert alert, Color color) : base(timestamp, alert, color)
        {
        }
    }

    /// <summary>
    /// Carries its own latitude and longitude, unlike StaticAlertDatum.
    /// </summary>
    public class NonStaticAlertDatum : DatumAlert
    {
        public NonStaticAlertDatum(DateTime timestamp, double latitude, double longitude, LorsaniaSensGridAlert alert, Color color) : base(timestamp, latitude, longitude, alert, color)
        {
        }
    }
}
