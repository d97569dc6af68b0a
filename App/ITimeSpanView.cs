/// <summary>
/// Date period that also exposes observable view bounds.
/// </summary>
public interface ITimeSpanView : IDateTimePeriod
{
	EventfulValue<DateTimePeriod> ViewBounds { get; }
}
