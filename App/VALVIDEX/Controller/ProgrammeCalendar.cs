/*
 * Models a working-time calendar as per-weekday Day entries with time ranges plus dated
 * CalendarException overrides, and measures the working time inside a period.
 * GetTotalWorkSecondsForPeriod walks the period day by day and sums GetTotalWorkSecondsForDay,
 * which picks exception ranges or weekday ranges and clips them to the requested times.
 * GetDayWorkDurationForDay makes the same choice but also reports each day's earliest start and
 * latest finish, which GetNormalisedNonWorkingTimes turns into 0 to 1 fractions of a period.
 * Exceptions must be kept sorted for the binary search that finds them.
 */
using Newtonsoft.Json;

namespace VALVIDEX.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.Contracts;
    using System.Xml;
    using System.Xml.Serialization;
    using TELSANIA.Resources;

    /// <summary>
    /// Exception marks an exception day that is non-working; a working exception day is reported as
    /// Working.
    /// </summary>
    public enum WorkingDayType
    {
        Exception,
        Working,
        NonWorking
    }
    
    /// <summary>
    /// Result of GetDayWorkDurationForDay; for non-working and exception days Duration is zero,
    /// EarliestStart is midnight and LatestFinish is the day's end.
    /// </summary>
    public class DayWorkDuration
    {
        public WorkingDayType WorkingDayType;
        public TimeSpan Duration;
        public double WorkSeconds;
        public DateTime EarliestStart;
        public DateTime LatestFinish;
    }
    
    public class ProgrammeCalendar : IProgrammeItem
    {
        [JsonIgnore]
        public Programme Programme { get; set; }

        [JsonIgnore]
        public List<ProgrammeTask> Tasks { get; set; }

        [JsonIgnore]
        public ProgrammeResource Resource { get; set; }

        private static readonly TimeSpan defaultStartTime = TimeSpan.Zero;
        /// <summary>
        /// Upper bound for every day except the last in GetTotalWorkSecondsForPeriod, so working
        /// time after 23:59:59 on those days is not counted.
        /// </summary>
        private static readonly TimeSpan defaultEndTime = new(23, 59, 59); // Never assume timespan not rolling over midnight
        public string Name { get; set; }    
        public string BaseCalendarName { get; set; }
        /// <summary>
        /// Key in Programme.CalendarMap and the target id of task and resource calendar links.
        /// </summary>
        public int UniqueId { get; set; }
        public WrappedDateTime StartDateTime { get; set; }
        public WrappedDateTime EndDateTime { get; set; }

        /// <summary>
        /// Matched by DayOfWeek; GetDayWorkDurationForDay returns null when no entry matches, and
        /// GetNormalisedNonWorkingTimes reads its result directly, so every weekday in a period
        /// needs an entry.
        /// </summary>
        public Day[] Days { get; set; }

        /// <summary>
        /// Length of one working day; Programme's creating constructor divides work seconds by 60
        /// times this to count working days.
        /// </summary>
        public int MinutesPerDay { get; set; }
        public int MinutesPerWeek { get; set; }
        public int MinutesPerMonth { get; set; }
        public int MinutesPerYear { get; set; }

        /// <summary>
        /// Must stay in the order CalendarExceptionComparer expects, because lookups use
        /// List.BinarySearch.
        /// </summary>
        public List<CalendarException> Exceptions { get; set; }

        public ProgrammeCalendar()
        {
            Tasks = new List<ProgrammeTask>();
            Exceptions = new List<CalendarException>();
        }

        /// <summary>
        /// Binary search with a null probe item and a comparer bound to the day; a negative index
        /// means no exception covers it.
        /// </summary>
        public CalendarException GetCalendarExceptionForDay(DateTime currentDay)
        {
            int index = Exceptions.BinarySearch(null, new CalendarExceptionComparer(currentDay));

            if (index < 0)
            {
                return null;
            }
            return Exceptions[index];
        }

        /// <summary>
        /// A non-working exception wins; a non-working weekday stays non-working unless a working
        /// exception supplies ranges; otherwise the weekday's Times apply, so a working exception
        /// on a working weekday does not use its own ranges.
        /// </summary>
        public DayWorkDuration GetDayWorkDurationForDay(DateTime currentDay, DateTime minTime, DateTime maxTime)
        {
            DayWorkDuration durationInfo = null;
            
            // 1. Is it a non-working day?
            // If so, we have no working hours to speak of, earliest start/
            // latest end both come back as the day start time
            
            // 2. Is it a normal working day?
            // As (1), but we calc the working hours
            
            // 3. Is it a day with an exception?
            // As (2), but the ranges could be interesting

            // run through times of the current date that belongs to the specified calendar
            for (int i = 0; i < Days.Length; i++)
            {
                Day day = Days[i];

                if (day.DayOfWeek == currentDay.DayOfWeek)
                {
                    DateTime latestFinish;
                    DateTime earliestStart;
                    TimeSpan duration = default(TimeSpan);
                    WorkingDayType workingDayType = WorkingDayType.Working;

                    var exception = GetCalendarExceptionForDay(currentDay);
                    var isANonWorkingDay = day.TypeOfDay == TypeOfDay.NonWorking;

                    if (exception != null && !exception.IsWorkingDay)
                    {
                        earliestStart = currentDay.Date;
                        latestFinish = currentDay.DayEnd();
                        workingDayType = WorkingDayType.Exception;
                    }
                    else if ((isANonWorkingDay && (exception == null || !exception.IsWorkingDay)))
                    {
                        earliestStart = currentDay.Date;
                        latestFinish = currentDay.DayEnd();
                        workingDayType = WorkingDayType.NonWorking;
                    }
                    else if (isANonWorkingDay && exception != null && exception.IsWorkingDay)
                    {
                        // Start and finish are seeded inverted, start at day end and finish at
                        // midnight, so GetInfo's min and max updates take the first real range;
                        // with no overlapping range they stay inverted, which callers detect as
                        // EarliestStart after LatestFinish.
                        earliestStart = currentDay.DayEnd();
                        latestFinish = currentDay.Date;  
                        GetInfo(currentDay, minTime, maxTime, ref latestFinish, ref earliestStart, ref duration, exception.Ranges);
                    }
                    else
                    {
                        earliestStart = currentDay.DayEnd();
                        latestFinish = currentDay.Date;
                        GetInfo(currentDay, minTime, maxTime, ref latestFinish, ref earliestStart, ref duration, day.Times);
                    }

                    durationInfo = new DayWorkDuration
                    {
                        WorkingDayType = workingDayType,
                        Duration = duration,
                        WorkSeconds = duration.TotalSeconds,
                        EarliestStart = earliestStart,
                        LatestFinish = latestFinish
                    };
                    break;
                }
            }

            return durationInfo;
        }   
        
        /// <summary>
        /// Drops ranges wholly outside minTime to maxTime, clips the rest, widens earliestStart and
        /// latestFinish and adds each clipped length to duration: range 08:00 to 17:00 with minTime
        /// 10:00 that day adds 7 h and sets earliestStart to 10:00.
        /// </summary>
        private static void GetInfo
            (
                DateTime currentDay, DateTime minTime, DateTime maxTime, 
                ref DateTime latestFinish, ref DateTime earliestStart, 
                ref TimeSpan duration, DateTime[,]times
                )
        {
            var timesCount = times.GetLength(0);
            for (int j = 0; j < timesCount; j++)
            {
                var startTime = times[j, 0];
                // Only the time of day is taken from the stored range; its date part is replaced
                // by currentDay.
                startTime = currentDay.Add(startTime.TimeOfDay);
                var endTime = times[j, 1];
                endTime = currentDay.Add(endTime.TimeOfDay);

                // If the start/end times of a day fall before or after the requested min/max times,
                // ignore the time as not meaningful
                if (startTime > maxTime || endTime < minTime)
                {
                    continue;
                }

                // Need to process our start/end times so
                // they're in relation to the wider calendar day
                if (minTime > startTime)
                {
                    startTime = minTime;
                }
                if (maxTime < endTime)
                {
                    endTime = maxTime; 
                }

                if (startTime < earliestStart)
                {
                    earliestStart = startTime;
                }

                if (latestFinish < endTime)
                {
                    latestFinish = endTime;
                }

                duration += endTime - startTime;
            }
        }
        
        /// <summary>
        /// The first day counts from startDate's time, the last up to endDate's time and the days
        /// between in full; Monday 12:00 to Tuesday 12:00 with 08:00 to 16:00 days gives 4 h + 4 h
        /// = 28800 s.
        /// </summary>
        public double GetTotalWorkSecondsForPeriod(DateTime startDate, DateTime endDate)
        {
            var startDay = startDate.Date;
            var startTime = startDate.TimeOfDay;
            var endDay = endDate.Date;
            var endTime = endDate.TimeOfDay;
            double eventWorkDuration = 0;

            for (var nextDay = startDay; nextDay <= endDay; nextDay = nextDay.AddDays(1))
            {
                var useStartTime = (nextDay == startDay ? startTime : defaultStartTime);
                var useEndTime = (nextDay == endDay ? endTime : defaultEndTime);

                var adder = GetTotalWorkSecondsForDay(nextDay, useStartTime, useEndTime);

                eventWorkDuration += adder;
            }

            return eventWorkDuration;
        }

        /// <summary>
        /// Same day rules as GetDayWorkDurationForDay, returning seconds only: a non-working
        /// exception gives 0, a non-working weekday gives 0 unless a working exception supplies its
        /// ranges, otherwise the weekday's Times are clipped.
        /// </summary>
        public double GetTotalWorkSecondsForDay(DateTime currentDay,  TimeSpan minTime, TimeSpan maxTime)
        {
            var day = Array.Find(Days, x => x.DayOfWeek == currentDay.DayOfWeek);
            var isNonWorkingDay = day.TypeOfDay == TypeOfDay.NonWorking;
            var exception = GetCalendarExceptionForDay(currentDay);
            
            if (exception != null && !exception.IsWorkingDay)
            {
                return 0;
            }

            if (isNonWorkingDay && exception == null)
            {
                return 0;
            }

            if (isNonWorkingDay)
            {
                return GetRangeDuration(minTime, maxTime, exception.Ranges);
            }
            
            return GetRangeDuration(minTime, maxTime, day.Times);
        }
        
        /// <summary>
        /// Works on times of day only; overlapping ranges are each counted in full, and ranges
        /// 08:00 to 12:00 and 13:00 to 17:00 within a full day give 8 h = 28800 s.
        /// </summary>
        private double GetRangeDuration(TimeSpan minTime, TimeSpan maxTime, DateTime[,] times)
        {
            var duration = default(TimeSpan);
            for (var i = 0; i < times.GetLength(0); i++)
            {
                var startTime = times[i, 0].TimeOfDay;
                var endTime = times[i, 1].TimeOfDay;

                // If the start/end times of a day fall before or after the requested min/max times,
                // ignore the time as not meaningful
                if (startTime > maxTime || endTime < minTime)
                {
                    continue;
                }

                // Need to process our start/end times so
                // they're in relation to the wider calendar day
                if (startTime < minTime)
                {
                    startTime = minTime;
                }
                if (endTime > maxTime)
                {
                    endTime = maxTime;
                }

                duration += endTime - startTime;
            }

            return duration.TotalSeconds;
        }

        /// <summary>
        /// The list always starts at 0 and ends at 1; each working day adds the fraction where work
        /// starts, unless it starts at or before the period start, which sets startsWorking, and
        /// where it ends, unless at or after the period end. A period 06:00 to 18:00 with work
        /// 08:00 to 16:00 gives 0, 2/12, 10/12, 1. Only each day's earliest start and latest finish
        /// are seen, so gaps inside a day are not reported.
        /// </summary>
        public void GetNormalisedNonWorkingTimes(DateTime startDateTime, DateTime endDateTime, out bool startsWorking, out List<float> nonWorkingNormalisedTimes)
        {
            var totalSeconds = startDateTime.TotalSecondsBetween(endDateTime);
            var startDay = startDateTime.Date;
            // Taking the end of the last day makes the less-than loop include that day.
            var finishDay = endDateTime.DayEnd();
            startsWorking = false;
            nonWorkingNormalisedTimes = new List<float> { 0f };

            for (var day = startDay; day < finishDay; day = day.AddDays(1))
            {
                var durationInfo = GetDayWorkDurationForDay(day, startDateTime, endDateTime);
                
                // A result of non-working or exception will mean no working hours for this day in this project/schedule
                if (durationInfo.WorkingDayType == WorkingDayType.NonWorking
                    || durationInfo.WorkingDayType == WorkingDayType.Exception)
                    continue;
                
                // Working time starts with a gap before the event start
                var earliestStart = durationInfo.EarliestStart;
                // Skips days whose work starts at or after the period end, or with no work in the period.
                if (earliestStart >= endDateTime || earliestStart > durationInfo.LatestFinish)
                    continue;
                
                // Only the first working day can start at or before the period start, so only it
                // can set startsWorking.
                if (earliestStart <= startDateTime)
                {
                    startsWorking = true;
                }
                else
                {
                    nonWorkingNormalisedTimes.Add
                    (
                        (float)(startDateTime.TotalSecondsBetween(earliestStart) / totalSeconds)
                    );
                }

                // Working time stops part way through the event
                var latestFinish = durationInfo.LatestFinish;
                // A day working up to or past the period end adds no closing boundary; the final 1
                // closes it.
                if (latestFinish >= endDateTime)
                    continue;

                nonWorkingNormalisedTimes.Add
                (
                    (float)(startDateTime.TotalSecondsBetween(latestFinish) / totalSeconds)
                );
            }
            
            nonWorkingNormalisedTimes.Add(1f);
        }
    }
}
