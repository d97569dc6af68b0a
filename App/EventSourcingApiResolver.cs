/// <summary>
/// Returns the API instance given at construction; Resolve does no lookup of its own.
/// </summary>
public readonly struct EventSourcingApiResolver : IEventSourcingApiResolver
{
	public readonly IEventSourcingApi EventSourcingApi;
	public IEventSourcingApi Resolve()
	{
		return EventSourcingApi;
	}

	public EventSourcingApiResolver(IEventSourcingApi eventSourcingApi)
	{
		EventSourcingApi = eventSourcingApi;
	}
}
