/*
 * Sets the position and alert state of each filtered stream object from the timeline's current
 * time. On every time change it binary-searches an object's data by timestamp and takes the datum
 * at or before that time. When the next datum is at most 30 minutes later, it may replace that
 * datum with a position interpolated between the two. The result feeds the object's Current and
 * LatestAlert values. The constructor subscribes to the timeline, and Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable IDE0065 // Misplaced using directive

/// <summary>
/// Orders data by Timestamp only, which the BinarySearch below relies on: each object's data must
/// already be sorted ascending by timestamp.
/// </summary>
public struct EventComparer : IComparer<LorsaniaSensGridInstrument.Datum>
{
    public static readonly EventComparer Instance = new EventComparer();
    public int Compare(LorsaniaSensGridInstrument.Datum x, LorsaniaSensGridInstrument.Datum y)
    {
        return x.Timestamp.CompareTo(y.Timestamp);
    }
}

public class StreamAnimation : IDisposable
{
    public readonly IStreamTimeline Timeline;
    public readonly ISensGridModels Models;
    private const double MaxAnimationMinutes = 30d;

    public StreamAnimation(IStreamTimeline timeline, ISensGridModels models)
    {
        Timeline = timeline;
        Models = models;
        Timeline.CurrentDateTime.OnValueChanged += CurrentDateTimeChanged;
    }

    public void Dispose()
    {
        Timeline.CurrentDateTime.OnValueChanged -= CurrentDateTimeChanged;
    }

    private void CurrentDateTimeChanged()
    {
        var tempList = ObjectPool.AcquireList<LorsaniaSensGridInstrument.Datum>();
        var currentDateTime = Timeline.CurrentDateTime.Value;
        var tempDatum = new LorsaniaSensGridInstrument.Datum(currentDateTime);
        foreach (var streamObject in Models.FilteredObjects)
        {
            if (streamObject.Item.Data.IsNullOrEmpty())
            {
                continue;
            }
            tempList.Clear();
            tempList.AddRange(streamObject.Item.Data);
            // Example with timestamps 10:00, 10:10 and 10:20. At 10:05 the search returns ~1, so
            // index becomes 1 and then 0, interpolating between the first two. At 10:25 the index
            // clamps to the last datum, and at 09:55 it clamps to the first. An exact match uses
            // that datum as it is.
            var index = tempList.BinarySearch(tempDatum, EventComparer.Instance);
            bool useInterpolated = false;
            if (index < 0)
            {
                index = ~index;
                useInterpolated = true;
            }
            if (index >= tempList.Count)
            {
                index = tempList.Count - 1;
                useInterpolated = false;
            }
            else if (index == 0)
            {
                useInterpolated = false;
            }
            if (useInterpolated)
            {
                index--;
            }
            // When interpolation returns null because the gap is too long, the earlier datum is
            // used unchanged.
            var datum = (useInterpolated ? GetInterpolatedEvent(tempList, currentDateTime, index) : null) ?? tempList[index];
            if (datum is LorsaniaSensGridInstrument.DatumAlert latestAlert)
            {
                streamObject.LatestAlert.Value = latestAlert;
                streamObject.Current.Value = streamObject.Item.FindPreviousNonAlertDatum(index);
            }
            else
            {
                streamObject.LatestAlert.Value = streamObject.Item.FindPreviousAlertDatum(index);
                streamObject.Current.Value = datum;
            }
        }
        ObjectPool.Release(tempList);
    }

    private static LorsaniaSensGridInstrument.Datum GetInterpolatedEvent(List<LorsaniaSensGridInstrument.Datum> eventList, DateTime currentDateTime, int previousIndex)
    {
        var prev = eventList[previousIndex];
        var next = eventList[previousIndex + 1];
        var timeBetween = next.Timestamp - prev.Timestamp;
        if (timeBetween.TotalMinutes > MaxAnimationMinutes)
        {
            return null;
        }
        // Only latitude and longitude are interpolated; altitude and the other fields come from
        // the earlier datum. Two minutes into a ten-minute gap gives a weight of 0.2.
        var weight = (currentDateTime - prev.Timestamp) / timeBetween;
        var latitude = prev.Latitude + (next.Latitude - prev.Latitude) * weight;
        var longitude = prev.Longitude + (next.Longitude - prev.Longitude) * weight;
        return new LorsaniaSensGridInstrument.Datum(prev.Id, currentDateTime, latitude, longitude, prev.Altitude, prev.RawDatum, prev.HasAlarms, prev.AlarmColour, prev.AlarmData, prev.Timestamp);
    }
}
