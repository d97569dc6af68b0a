/// <summary>
/// Keeps every registered time span view bound to the leader's view bounds.
/// </summary>
public class TimeSpanViews : MultiModelSynchronizer<ITimeSpanView>, ITimeSpanViews
{
    protected override void Bind(ITimeSpanView bind, ITimeSpanView to)
		=> bind.ViewBounds.Bind(to.ViewBounds);

	protected override void UnBind(ITimeSpanView bind, ITimeSpanView from)
		=> bind.ViewBounds.UnBind(from.ViewBounds);
}
