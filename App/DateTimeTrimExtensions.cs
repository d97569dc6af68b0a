/*
 * Rounds DateTimes to the nearest second, minute, hour or day, with halves rounding up. Each
 * helper rebuilds the value from a truncated base plus a rounded offset, so overflow into the next
 * unit carries correctly. Results are built with the DateTime constructor without a kind, so they
 * come back Unspecified.
 */
using System;

public static class DateTimeTrimExtensions {
    public static void TrimDate(this DateTimeTrim trim, ref DateTime dateTime) {
        dateTime = trim.TrimDate(dateTime);
    }
    public static DateTime TrimDate(this DateTimeTrim trim, DateTime dateTime) {
        switch (trim) {
            case DateTimeTrim.Second:
                return TrimDateSecond(dateTime);
            case DateTimeTrim.Minute:
                return TrimDateMinute(dateTime);
            case DateTimeTrim.Hour:
                return TrimDateHour(dateTime);
            case DateTimeTrim.Day:
            // Any trim value other than Second, Minute or Hour rounds to the day.
            default:
                return TrimDateDay(dateTime);
        }
    }

    public static DateTime TrimDateDay(this DateTime dateTime) {

            // The day is counted from the first of the month. The 15th at 13:00 gives 1st + 15
            // days, which is the 16th at 00:00. The 15th at 11:00 gives the 15th at 00:00.
            int days = dateTime.Hour >= 12 ? dateTime.Day : dateTime.Day - 1;

            return new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0).AddDays(days);
        }

    public static DateTime TrimDateHour(DateTime dateTime) {

        // Counting hours from midnight lets 23:45 become 24 hours, which is 00:00 the next day.
        int hours = dateTime.Minute >= 30 ? dateTime.Hour + 1 : dateTime.Hour;

        return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0).AddHours(hours);
    }

    public static DateTime TrimDateMinute(DateTime dateTime) {

        int minutes = dateTime.Second >= 30 ? dateTime.Minute + 1 : dateTime.Minute;

        return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0).AddMinutes(minutes);
    }

    public static DateTime TrimDateSecond(DateTime dateTime) {

        int seconds = dateTime.Millisecond >= 500 ? dateTime.Second + 1 : dateTime.Second;

        return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0).AddSeconds(seconds);
    }
}
