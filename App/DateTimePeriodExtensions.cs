using System;
using System.Collections.Generic;

public static class DateTimePeriodExtensions
{
    /// <summary>
    /// Where the date lies in the period: 0 at its start, 1 at its finish.
    /// </summary>
    public static double InverseLerp<T>(this T period, DateTime dateTime) where T : IDateTimePeriod
        => DateTimePeriod.InverseLerp(period.StartDateTime, period.FinishDateTime, dateTime);

    /// <summary>
    /// The date at t through the period: its start at 0, its finish at 1.
    /// </summary>
    public static DateTime Lerp<T>(this T period, double t) where T : IDateTimePeriod
        => DateTimePeriod.Lerp(period.StartDateTime, period.FinishDateTime, t);

    /// <summary>
    /// Inserts the item after every item that starts at or before it, so the list stays ordered by
    /// start date.
    /// </summary>
    public static void InsertByStartDate<T>(this List<T> list, T item) where T : IDateTimePeriod
        => list.Insert(IndexAfterStart(list, item), item);

    public static void InsertByStartDate<T>(this Lorsania.IEventfulList<T> list, T item) where T : IDateTimePeriod
        => list.Insert(IndexAfterStart(list, item), item);

    private static int IndexAfterStart<T>(IReadOnlyList<T> list, T item) where T : IDateTimePeriod
    {
        var index = list.Count;
        while (index > 0 && list[index - 1].StartDateTime > item.StartDateTime) index--;
        return index;
    }

    public static TimeSpan GetSpan<T>(this T period) where T : IDateTimePeriod => period.FinishDateTime - period.StartDateTime;

    /// <summary>
    /// True when the period lasts longer than thresholdSeconds.
    /// </summary>
    public static bool HasDuration<T>(this T period, double thresholdSeconds) where T : IDateTimePeriod
        => period.GetSpan().TotalSeconds > thresholdSeconds;

    /// <summary>
    /// The start is always inside; the finish only when includeFinish is set.
    /// </summary>
    public static bool DoDatesContain<T>(this T period, DateTime dateTime, bool includeFinish = true) where T : IDateTimePeriod
        => dateTime >= period.StartDateTime && (includeFinish ? dateTime <= period.FinishDateTime : dateTime < period.FinishDateTime);

    /// <summary>
    /// For a date outside the period, the time between it and the nearer end of the period.
    /// </summary>
    public static TimeSpan ShortestTimeSpanToExcludedTime<T>(this T period, DateTime dateTime) where T : IDateTimePeriod
        => dateTime < period.StartDateTime ? period.StartDateTime - dateTime : dateTime - period.FinishDateTime;

    public static bool DoDatesOverlap<T, U>(this T a, U b) where T : IDateTimePeriod where U : IDateTimePeriod
        => a.StartDateTime < b.FinishDateTime && b.StartDateTime < a.FinishDateTime;

    /// <summary>
    /// A null side gives the other side.
    /// </summary>
    public static DateTimePeriod? Encapsulate(this DateTimePeriod? a, DateTimePeriod? b)
    {
        if (!a.HasValue) return b;
        if (!b.HasValue) return a;
        return a.Value.Encapsulate(b.Value);
    }

    /// <summary>
    /// Orders by start, then by finish.
    /// </summary>
    public static int CompareDates<T>(this T a, T b) where T : IDateTimePeriod
    {
        var result = a.StartDateTime.CompareTo(b.StartDateTime);
        return result != 0 ? result : a.FinishDateTime.CompareTo(b.FinishDateTime);
    }
}
