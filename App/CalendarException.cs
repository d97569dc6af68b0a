/*
 * Defines a date-bounded exception to a working calendar, marking whether it is a working period
 * and holding optional time ranges, plus a comparer that places an exception before, on or after a
 * fixed day.
 */
using System;
using System.Collections.Generic;

public class CalendarExceptionComparer : IComparer<CalendarException>
{
    private DateTime _currentDay;

    public CalendarExceptionComparer(DateTime currentDay)
    {
        _currentDay = currentDay;
    }

    /// <summary>
    /// Only x and the stored day decide the result: 1 when x starts after that day, -1 when x ended
    /// on or before it, and 0 when the day lies in [StartDate, EndDate).
    /// </summary>
    public int Compare(CalendarException x, CalendarException y)
    {
        if (x.StartDate > _currentDay)
            return 1;
        else if (x.EndDate <= _currentDay)
            return -1;
        else
            return 0;
    }
}

public class CalendarException
{
    public bool IsWorkingDay;
    public DateTime StartDate;
    public DateTime EndDate;
    public DateTime[,] Ranges;

    public CalendarException(bool isWorkingDay, DateTime startDate, DateTime endDate, DateTime[,] ranges)
    {
        IsWorkingDay = isWorkingDay;
        StartDate = startDate;
        EndDate = endDate;
        Ranges = ranges;
    }
}
