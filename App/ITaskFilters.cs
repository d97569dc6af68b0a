/// <summary>
/// The task filters kept bound to the leader's settings.
/// </summary>
public interface ITaskFilters : IMultiModelSynchronizer<ITaskFilter>
{
}
