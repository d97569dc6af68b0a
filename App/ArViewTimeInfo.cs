using Newtonsoft.Json;
using System;
using System.Text;

/// <summary>
/// Places where an ArView for can be found for a certain time period
/// </summary>
[Serializable]
public class ArViewTimeInfo
{
    //The time period which the view is valid
    public DateTimePeriod DateRange { get; set; }

    //Place in the GlbCache bucket  where the time variant model ArView can be found
    public string BucketKey { get; set; }

    //Full file name in the GlbCache bucket where the time variant model ArView can be found
    public string ObjectKey { get; set; }

    /// <summary>
    /// Requires a valid range and both storage keys.
    /// </summary>
    [JsonIgnore]
    public bool IsValid => DateRange.IsValid && !string.IsNullOrEmpty(BucketKey) && !string.IsNullOrEmpty(ObjectKey);

    /// <summary>
    /// An invalid period drops the whole time info, including the bucket and object keys. A valid
    /// one keeps any existing keys and replaces only the range.
    /// </summary>
    public static void SetDateRange(ArView view, DateTimePeriod period)
    {
        if (view == null)
        {
            return;
        }

        if (period.IsValid)
        {
            view.timeInfo ??= new ArViewTimeInfo();
            view.timeInfo.DateRange = period;
        }
        else
        {
            view.timeInfo = null;
        }
    }

    /// <summary>
    /// DateRange is a value type, so it is copied rather than shared.
    /// </summary>
    public ArViewTimeInfo Clone()
    {
        return new ArViewTimeInfo
        {
            DateRange = DateRange,
            BucketKey = BucketKey,
            ObjectKey = ObjectKey
        };
    }

    public void AppendDetails(StringBuilder text)
    {
        text.AppendLine().Append("  TimeInfo: ");
        text.AppendLine().Append("    DateRange: ").Append(DateRange);
        text.AppendLine().Append("    BucketKey: ").Append(BucketKey);
        text.AppendLine().Append("    ObjectKey: ").Append(ObjectKey);
    }

    public override string ToString()
    {
        return $"{nameof(ArViewTimeInfo)}({DateRange}: {BucketKey}/{ObjectKey})";
    }

    /// <summary>
    /// Both null counts as the same, and exactly one null as different. Only the date range is
    /// compared, not the keys.
    /// </summary>
    public static bool AreSameDates(ArViewTimeInfo a, ArViewTimeInfo b)
    {
        var rangeA = a?.DateRange;
        var rangeB = b?.DateRange;
        if (rangeA.HasValue != rangeB.HasValue)
        {
            return false;
        }
        if (!rangeA.HasValue)
        {
            return true;
        }

        return rangeA.GetValueOrDefault() == rangeB.GetValueOrDefault();
    }
}

public static class ArViewTimeInfoExtensions
{
    /// <summary>
    /// Null-safe form of IsValid.
    /// </summary>
    public static bool IsValid(this ArViewTimeInfo info) => info != null && info.IsValid;
}
