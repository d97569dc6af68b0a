/*
 * Normalizes task dates: both dates are trimmed by day, and a finish less than 60 minutes after
 * the start is moved to exactly start plus 60 minutes.
 */
using System;

public static class TaskUtils
{
    private const int MinimumTaskDurationMinutes = 60;

    public static void TrimDates(ref DateTime startDate, ref DateTime finishDate)
    {
        DateTimeTrimExtensions.TrimDate(DateTimeTrim.Day, ref startDate);
        DateTimeTrimExtensions.TrimDate(DateTimeTrim.Day, ref finishDate);
    }

    public static void EnsureMinimumDuration(DateTime startDate, ref DateTime finishDate)
    {
        TimeSpan duration = finishDate - startDate;

        // For example, equal start and finish dates give a finish one hour after the start.
        if (duration.TotalMinutes < MinimumTaskDurationMinutes)
            finishDate = startDate.AddMinutes(MinimumTaskDurationMinutes);
    }
}
