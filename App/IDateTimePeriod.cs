using System;

/// <summary>
/// Anything that spans a start and a finish date (tasks, assignments, programmes, periods).
/// </summary>
public interface IDateTimePeriod
{
    DateTime StartDateTime { get; }
    DateTime FinishDateTime { get; }
}
