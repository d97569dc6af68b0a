using System.Threading.Tasks;

/// <summary>
/// The current view of a project's events (the latest event per key), as the backend keeps it.
/// </summary>
public interface IViewService
{
	ulong MostRecentEventId { get; }

	Task Startup();
	Task Reset();
	Task LoadProject(string projectId);
	Task LoadObjectTypes(string[] objectTypes);
	Task LoadObjectTypesForTenant(int tenantId, string[] objectTypes);

	IEvent[] GetCurrentEvents();
}
