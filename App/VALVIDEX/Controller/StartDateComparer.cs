/*
 * Orders date periods by start date only, earliest first; the shared Instance can be reused for
 * every sort.
 */
using System;
using System.Collections.Generic;

namespace VALVIDEX.Controller
{
    public class StartDateComparer<T> : IComparer<T>
        where T : IDateTimePeriod
    {
        public static readonly StartDateComparer<T> Instance = new();

        public int Compare(T x, T y)
        {
            return DateTime.Compare(x.StartDateTime, y.StartDateTime);
        }
    }
}
