/*
 * Exposes the current event sourcing API, a testing flag and async auto-startup.
 */
using System.Threading.Tasks;

public interface IEventSourcingApiController
{
    bool IsTesting { get; }
    IEventSourcingApi CurrentApi { get; }
    IEventSourcingApi CurrentOrTestAPI { get; }

    Task AutoStartup();
}
