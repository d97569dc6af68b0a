/*
 * Fills the inspector with the current reading and the alarms of a single selected streamed
 * device, and refreshes the inspector when that reading changes. ProvideData first detaches from
 * the object it tracked before. When the targets give exactly one StreamObject whose current value
 * is not an alert, it writes status fields and then alarm fields into the shared InspectorData,
 * and hooks InspectorView.RefreshDelayed to that object's Current. Status fields are four fixed
 * reading properties plus any raw JSON keys that match the instrument's visible columns, with
 * date-like text moved into the project's time zone. TryFilterKey reads _currentObject, so it
 * works only while ProvideData has set it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Deets;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ObjectStreamingStatusDataProvider : IInspectorDataProvider
{
    /// <summary>
    /// The object whose Current is hooked to the inspector refresh. It is kept so the handler can
    /// be removed on the next call, and TryFilterKey reads its visible columns.
    /// </summary>
    private StreamObject _currentObject;

    public Feature Feature { get { return Features.LiveAsBuilt; }}
    
    public readonly IInspectorView InspectorView;

    
    public ObjectStreamingStatusDataProvider(IInspectorView inspectorView)
    {
        InspectorView = inspectorView;
    }

    public void ProvideData(InspectorData data)
    {
        // The handler is removed on every call, even when the same object is selected again. It is
        // re-added below only if that object passes the alert check.
        if (_currentObject != null)
        {
            _currentObject.Current.OnValueChanged -= InspectorView.RefreshDelayed;
            _currentObject = null;
        }
        
        if (data.Targets.TryGetOnlyOneOfType(out StreamObject streamedObject) == true)
        {
            _currentObject = streamedObject;

            // An alert reading returns here before the handler is hooked, so later changes to that
            // object's Current do not refresh the inspector.
            if (_currentObject == null || _currentObject.Current.Value is LorsaniaSensGridInstrument.DatumAlert)
            {
                return;
            }
            
            GatherStatusSettings(data, streamedObject);
            GatherAlarmSettings(data, streamedObject);

            // This runs even when Current.Value is still null and both gatherers returned early,
            // so the inspector is refreshed when the first reading arrives.
            _currentObject.Current.OnValueChanged += InspectorView.RefreshDelayed;
        }
    }

    private void GatherStatusSettings(InspectorData data, StreamObject streamedObject)
    {
        LorsaniaSensGridInstrument.Datum datum = streamedObject.Current.Value;
        if (datum == null)
        {
            return;
        }

        // GetOrCreate gives the slot for this data type. Its array is replaced as a whole below,
        // and listeners are notified once.
        EventfulValue<ObjectStreamingStatusData> value = data.GetOrCreate<ObjectStreamingStatusData>();;
        
        // Four fixed fields come first. For an interpolated reading the two coordinate headings
        // gain a suffix, giving "Latitude (Estimated)" and "Longitude (Estimated)".
        List<EventfulField> statusData = new List<EventfulField>()
        {
            EventfulField.Create<long>(nameof(LorsaniaSensGridInstrument.Datum.Id), datum.Id),
            EventfulField.Create<string>(nameof(LorsaniaSensGridInstrument.Datum.Timestamp), datum.Timestamp.ToString()),
            EventfulField.Create<string>(datum.IsInterpolated ? $"{nameof(LorsaniaSensGridInstrument.Datum.Latitude)} (Estimated)" : nameof(LorsaniaSensGridInstrument.Datum.Latitude), datum.Latitude.ToString()),
            EventfulField.Create<string>(datum.IsInterpolated ? $"{nameof(LorsaniaSensGridInstrument.Datum.Longitude)} (Estimated)" : nameof(LorsaniaSensGridInstrument.Datum.Longitude), datum.Longitude.ToString()),
        };
        
        // Only raw keys matching a visible column are shown; values (not numbers) that parse as dates are shown
        // in the project's local time.
        foreach (KeyValuePair<string, JToken> pair in datum.RawDatum)
        {
            // Null values and keys that match no visible column are skipped. The shown heading
            // comes from the column map, not from the raw key.
            if (pair.Value != null && TryFilterKey(pair.Key, out string heading))
            {
                string stringValue = pair.Value.ToString();
                if (pair.Value.Type is not (JTokenType.Integer or JTokenType.Float) && TryParseDateTime(stringValue, streamedObject.Item.Project.TimeZoneInfo, out DateTime localDateTime))
                {
                    statusData.Add(EventfulField.Create<string>(heading, localDateTime.ToString()));
                }
                else
                {
                    statusData.Add(EventfulField.Create<string>(heading, stringValue));
                }
            }
        }

        // A new array replaces the old one, so the previous selection's fields do not linger.
        // Listeners are notified only after the whole list is built.
        value.Value.StatusData = statusData.ToArray();
        value.InvokeOnValueChanged();
    }

    private void GatherAlarmSettings(InspectorData data, StreamObject streamedObject)
    {
        LorsaniaSensGridInstrument.Datum datum = streamedObject.Current.Value;
        // When the reading has no alarms, the alarm slot is neither requested nor written.
        if (datum == null || datum.HasAlarms == false)
        {
            return;
        }

        EventfulValue<DeviceAlarmData> value = data.GetOrCreate<DeviceAlarmData>();

        List<EventfulField> alarmData = new List<EventfulField>();

        foreach (SensGridAlarmData alarm in datum.AlarmData)
        {
            // Each alarm becomes one entry named after the alarm, and its details go into that
            // entry's Fields list.
            HeaderFieldData alarmModel = new HeaderFieldData(null, false);
            
            alarmData.Add(EventfulField.Create(alarm.Name, alarmModel));

            // Five fixed fields in this order, followed by every pair of alarm.Data in the order
            // the dictionary enumerates them.
            alarmModel.Fields.Add(EventfulField.Create("Alarm Name", alarm.Name));
            alarmModel.Fields.Add(EventfulField.Create("Alarm Code", alarm.Code.ToString()));
            alarmModel.Fields.Add(EventfulField.Create("Alarm Index Level", alarm.IndexLevel.ToString()));
            alarmModel.Fields.Add(EventfulField.Create("Project Alarm Code", alarm.ProjectAlarmCode));
            alarmModel.Fields.Add(EventfulField.Create("Action Code", alarm.ActionCode));
            
            foreach (KeyValuePair<string, string> pair in alarm.Data)
            {
                alarmModel.Fields.Add(EventfulField.Create(pair.Key, pair.Value));
            }
        }
        
        value.Value.AlarmData = alarmData.ToArray();
        value.InvokeOnValueChanged();
    }
    
    private bool TryParseDateTime(string input, TimeZoneInfo timeZoneInfo, out DateTime localDateTime)
    {
        // Text with no zone information parses with Kind Unspecified and is returned unchanged,
        // taken as already in project time. Text ending in Z or an offset gets Kind Utc or Local,
        // so it falls through to the next step.
        if (DateTime.TryParse(input, null, DateTimeStyles.RoundtripKind, out localDateTime) && localDateTime.Kind == DateTimeKind.Unspecified)
        {
            return true;
        }
        if (DateTimeOffset.TryParse(input, out DateTimeOffset offset))
        {
            // Zoned text goes through UTC into the project zone. For example, 08:00Z in a zone at
            // UTC+10 is shown as 18:00.
            localDateTime = TimeZoneInfo.ConvertTimeFromUtc(offset.UtcDateTime, timeZoneInfo);
            return true;
        }
        // This is the last attempt, with default styles, and its result gets no zone conversion.
        if (DateTime.TryParse(input, out localDateTime) == true)
        {
            return true;
        }
        
        return false;
    }
    
    private bool TryFilterKey(string key, out string heading)
    {
        // Each key of the visible-column map is tried as a case-insensitive prefix, and the first
        // match wins. So raw key "tilt_x" matches a column "Tilt" and takes that column's trimmed
        // heading, or the raw key itself when the heading is null or empty.
        foreach (string column in _currentObject.Item.VisibleColumns.Keys)
        {
            if (key.StartsWith(column, StringComparison.OrdinalIgnoreCase) == true)
            {
                heading = _currentObject.Item.VisibleColumns[column];
                if (string.IsNullOrEmpty(heading) == true) heading = key;
                else heading = heading.Trim();
                return true;
            }
        }

        heading = null;
        return false;
    }
}
