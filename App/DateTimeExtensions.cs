using System;

public static class DateTimeExtensions
{
    public static DateTime Min(this DateTime a, DateTime b) => a <= b ? a : b;

    public static DateTime Max(this DateTime a, DateTime b) => a >= b ? a : b;

    /// <summary>
    /// The last second of the date's day (23:59:59), matching the calendars' day end.
    /// </summary>
    public static DateTime DayEnd(this DateTime dateTime) => dateTime.Date + new TimeSpan(23, 59, 59);

    public static double TotalSecondsBetween(this DateTime from, DateTime to) => (to - from).TotalSeconds;

    public static double InverseLerp(DateTime a, DateTime b, DateTime value) => DateTimePeriod.InverseLerp(a, b, value);

    /// <summary>
    /// Equal to within a minute, as dates survive a round trip through a spreadsheet.
    /// </summary>
    public static bool IsApproximately(this DateTime a, DateTime b) => Math.Abs((a - b).TotalMinutes) < 1d;
}
