/// <summary>
/// Binds each registered task filter's settings to the settings of the leader filter.
/// </summary>
public class TaskFilters : MultiModelSynchronizer<ITaskFilter>, ITaskFilters
{
	protected override void Bind(ITaskFilter bind, ITaskFilter to) 
		=> bind.Bind(to);
    
	protected override void UnBind(ITaskFilter bind, ITaskFilter from) 
		=> bind.UnBind(from);
}
