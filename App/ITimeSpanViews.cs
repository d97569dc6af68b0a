/// <summary>
/// The time span views kept in step with the leader's view bounds.
/// </summary>
public interface ITimeSpanViews : IMultiModelSynchronizer<ITimeSpanView>
{
}
