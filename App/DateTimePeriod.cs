using Newtonsoft.Json;
using System;

/// <summary>
/// A time period in C# native types that uses DateTimes instead of ticks.
/// </summary>
public readonly struct DateTimePeriod : IDateTimePeriod {

    /// <summary>
    /// This period has its start after its finish, thus is easy to use as a factory value for min max functions
    /// </summary>
    public static DateTimePeriod MaxMin => new DateTimePeriod(DateTime.MaxValue, DateTime.MinValue);

    // interelated structs need to default to legacy serializer until this is fixed
    // https://github.com/JamesNK/Newtonsoft.Json/issues/2693

    [JsonProperty("start")]
    public DateTime StartDateTime { get; }

    [JsonProperty("finish")]
    public DateTime FinishDateTime { get; }

    /// <summary>
    /// Indicates if this period is well formed. Start after finish, or default are examples of invalid.
    /// </summary>
    [JsonIgnore]
    public bool IsValid => StartDateTime <= FinishDateTime && (StartDateTime != default);

    [JsonConstructor]
    public DateTimePeriod(DateTime start, DateTime finish) {
        StartDateTime = start;
        FinishDateTime = finish;
    }

    /// <summary>
    /// A negative span gives a start after the finish, so IsValid is false.
    /// </summary>
    public DateTimePeriod(DateTime start, TimeSpan span) {
        StartDateTime = start;
        FinishDateTime = start + span;
    }

    public DateTimePeriod(DateTimePeriod copy) : this(copy.StartDateTime, copy.FinishDateTime) { }

    public DateTimePeriod(IDateTimePeriod copy) : this(copy.StartDateTime, copy.FinishDateTime) { }

    public override string ToString() {
        return $"{nameof(DateTimePeriod)}({StartDateTime} -> {FinishDateTime} = {this.GetSpan()})";
    }

    /// <summary>
    /// Standard lerp for DateTime
    /// </summary>
    /// <param name="a">Start datetime</param>
    /// <param name="b">End datetime</param>
    /// <param name="t">[0, 1] time between a and b</param>
    /// <returns>Datetime between a and b at time t</returns>
    public static DateTime Lerp(DateTime a, DateTime b, double t) {
        // Values of t outside 0–1 extrapolate, and the DateTime constructor throws if the ticks
        // leave its range. The result's Kind is always Unspecified. For example, from 00:00 to
        // 10:00 at t = 0.25 this gives 02:30.
        return new DateTime(a.Ticks + (long)((b.Ticks - a.Ticks) * t));
    }

    /// <summary>
    /// Standard inverse lerp for datetime: returns 'what time' value is equivilant to between a and b if lerped by Lerp(a, b, return).
    /// If value is identical to a and b the return would be 0.5.
    /// </summary>
    /// <param name="a">Starting datetime a</param>
    /// <param name="b">Ending datetime b</param>
    /// <param name="value">Time datetime to find lerp time for</param>
    /// <returns>Time between a and b that is equivilient to the passed in time</returns>
    public static double InverseLerp(DateTime a, DateTime b, DateTime value) {
        // Values outside a–b give results below 0 or above 1. For example, with a = 00:00 and b =
        // 10:00, a value of 02:30 gives 0.25.
        long diff = b.Ticks - a.Ticks;
        if (diff == 0)
            return 0.5;
        
        return (double)(value.Ticks - a.Ticks) / diff;
    }

    /// <summary>
    /// Clamp a datetime value between the min and max values.
    /// </summary>
    /// <param name="min">The min (first) datetime to use for clamping</param>
    /// <param name="max">The max (last) datetime to use for clamping</param>
    /// <param name="value">The value to clamp</param>
    /// <returns>The clamped datetime value</returns>
    public static DateTime Clamp(DateTime min, DateTime max, DateTime value) {
        // Min is checked first, so if min > max, values below min return min.
        if (value < min)
            return min;

        if (value > max)
            return max;

        return value;
    }

    /// <summary>
    /// Clamp a datetime value into this period.
    /// </summary>
    public DateTime Clamp(DateTime value) => Clamp(StartDateTime, FinishDateTime, value);

    /// <summary>
    /// Returns a new datetime period giving only the new times that overlap this time period and the passed in time period
    /// </summary>
    /// <param name="bounds">The period to clamp this instance by</param>
    public DateTimePeriod Clamp<T>(T bounds) where T : IDateTimePeriod {
        // Non-overlapping periods give a start after the finish, which IsValid reports as false.
        return new DateTimePeriod(DateTimeExtensions.Max(StartDateTime, bounds.StartDateTime), DateTimeExtensions.Min(FinishDateTime, bounds.FinishDateTime));
    }

    /// <summary>
    /// Returns a new time period that covers the time of the current time, but also the value of element to encapsulate
    /// </summary>
    /// <param name="value">The item to encapsulate with</param>
    public DateTimePeriod Encapsulate<T>(T value) where T : IDateTimePeriod {
        return new DateTimePeriod(DateTimeExtensions.Min(StartDateTime, value.StartDateTime), DateTimeExtensions.Max(FinishDateTime, value.FinishDateTime));
    }

    /// <summary>
    /// Returns a new time period that covers the time of the current time, but also the value of element to encapsulate
    /// </summary>
    /// <param name="value">The item to encapsulate with</param>
    public DateTimePeriod Encapsulate(DateTime value) {
        return new DateTimePeriod(DateTimeExtensions.Min(StartDateTime, value), DateTimeExtensions.Max(FinishDateTime, value));
    }

    /// <summary>
    /// DateTime equality compares ticks only, so Kind is ignored.
    /// </summary>
    public bool Equals(DateTimePeriod other) {
        return StartDateTime == other.StartDateTime && FinishDateTime == other.FinishDateTime;
    }

    public override bool Equals(object? other) {
        return other is DateTimePeriod period && Equals(period);
    }

    public override int GetHashCode() {
        return HashCode.Combine(StartDateTime, FinishDateTime);
    }

    public static bool operator ==(DateTimePeriod a, DateTimePeriod b) => a.Equals(b);

    public static bool operator !=(DateTimePeriod a, DateTimePeriod b) => !a.Equals(b);
}
