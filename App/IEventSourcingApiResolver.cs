/// <summary>
/// Gives the IEventSourcingApi to use, through a single Resolve call.
/// </summary>
public interface IEventSourcingApiResolver
{
	IEventSourcingApi Resolve();
}
