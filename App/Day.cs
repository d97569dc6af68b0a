/*
 * Describes one weekday of a calendar: its day of week, whether it is working, non-working or
 * default, and an optional table of times.
 */
using System;

public class Day
{
    public const string Default = "DEFAULT";
    public const string Working = "WORKING";
    public const string NonWorking = "NON_WORKING";

    public DayOfWeek DayOfWeek;
    public TypeOfDay TypeOfDay;
    public DateTime[,] Times;

    /// <summary>
    /// Matching is ordinal, so case must agree exactly; "working", null or any other string falls
    /// through to TypeOfDay.Default.
    /// </summary>
    public static TypeOfDay GetTypeOfDay(string type)
    {
        if (string.Equals(type, Working, StringComparison.Ordinal))
        {
            return TypeOfDay.Working;
        }
        else if (string.Equals(type, NonWorking, StringComparison.Ordinal))
        {
            return TypeOfDay.NonWorking;
        }
        else
        {
            return TypeOfDay.Default;
        }
    }

    public Day(DayOfWeek dayOfWeek, TypeOfDay typeOfDay, DateTime[,] times = null)
    {
        DayOfWeek = dayOfWeek;
        TypeOfDay = typeOfDay;
        Times = times;
    }
}
