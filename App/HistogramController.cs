/*
 * Counts how many Gantt tasks overlap each day of the project date range, scales those counts to
 * 0..1 and writes them into the shared histogram list. It recalculates whenever the task
 * collection or the date range changes. Until a range arrives the dates are default, and
 * SetTimelineTaskHistogram does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;

public class HistogramController
{
    public readonly IHistogram HistogramData;
    public readonly IProgrammeTasks ProgrammeTasks;

    private DateTime _startDate;
    private DateTime _finishDate;
    private float _max;

    private List<float> _dayCounts = new List<float>();

    public HistogramController(IProjectTimeline projectTimeline, IProgrammeTasks programmeTasks, IHistogram histogramData)
    {
        HistogramData = histogramData;
        ProgrammeTasks = programmeTasks;

        ProgrammeTasks.AllGanttTasks.OnCollectionModified += () => SetTimelineTaskHistogram(ProgrammeTasks.AllGanttTasks);
        projectTimeline.ProjectDateRange.OnValueChangedTo += OnProjectDateRangeChanged;
    }

    private void OnProjectDateRangeChanged(DateTimePeriod range)
    {
        _startDate = range.StartDateTime;
        _finishDate = range.FinishDateTime;

        if (ProgrammeTasks.AllGanttTasks.IsNullOrEmpty() == false)
        {
            SetTimelineTaskHistogram(ProgrammeTasks.AllGanttTasks);
        }
    }

    public void SetTimelineTaskHistogram(IReadOnlyEventfulList<ProgrammeTask> tasks)
    {
        if (_startDate == default || _finishDate == default)
            return;

        ClearData();

        // Both ends are included when the times match, so a range from the 1st to the 3rd gives
        // three entries.
        for (var date = _startDate; date <= _finishDate; date = date.AddDays(1))
        {
            var dayStart = date.Date;
            var dayEnd = DateTimeExtensions.DayEnd(date);

            // A task counts when it starts before the day ends and finishes after it begins, so
            // touching only a boundary instant is not counted.
            var count = tasks.Count(act =>
                (DateTime)act.StartDateTime < dayEnd &&
                (DateTime)act.FinishDateTime > dayStart);

            AddValue(count);
        }

        Normalise();
    }

    private void AddValue(float value)
    {
        _dayCounts.Add(value);
        if (value > _max)
        {
            _max = value;
        }
    }

    private void ClearData()
    {
        // A max of -1 lets the first value, even zero, become the max.
        _max = -1;
        _dayCounts.Clear();
    }

    private void Normalise()
    {
        CopyNormalised(_dayCounts, HistogramData.NormalisedList, _max);
    }

    private void CopyNormalised(List<float> source, IEventfulList<float> dest, float maxVal)
    {
        dest.Clear();

        foreach (var value in source)
        {
            // Counts 2, 4 and 0 with max 4 become 0.5, 1 and 0; an all-zero range yields zeros
            // instead of dividing by zero.
            dest.Add(maxVal > 0 ? value / maxVal : 0f);
        }
    }
}
