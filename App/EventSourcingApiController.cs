using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Holds the event sourcing API over the backend's event and view services, and, while the app is
/// offline, one over the local test service; the project scenes take whichever is current.
/// </summary>
public class EventSourcingApiController : IEventSourcingApiController, IEventSourcingApiResolver
{
    public readonly IOfflineMode OfflineMode;
    public readonly IViewService ViewService;
    public readonly IEventCallbacks Callbacks;
    public readonly IProjectGuidProvider ProjectGuid;
    public readonly IAuthenticationApi MainToken;

    private IEventSourcingApi _testApi;

    public IEventSourcingApi CurrentApi { get; }

    /// <summary>
    /// Testing runs offline, on events that never leave the app.
    /// </summary>
    public bool IsTesting => OfflineMode.Value;

    /// <summary>
    /// The test API is built the first time it is asked for.
    /// </summary>
    public IEventSourcingApi CurrentOrTestAPI => IsTesting
        ? _testApi ??= new EventSourcingApi(new TestEventService(MainToken), ViewService, Callbacks, Debug.LogException, ProjectGuid)
        : CurrentApi;

    public EventSourcingApiController(IEventService eventService, IViewService viewService, IEventCallbacks callbacks, IProjectGuidProvider projectGuid,
        IOfflineMode offlineMode, IMainToken mainToken)
    {
        OfflineMode = offlineMode;
        ViewService = viewService;
        Callbacks = callbacks;
        ProjectGuid = projectGuid;
        MainToken = mainToken;
        CurrentApi = new EventSourcingApi(eventService, viewService, callbacks, Debug.LogException, projectGuid);
    }

    public Task AutoStartup() => CurrentOrTestAPI.Startup();

    public IEventSourcingApi Resolve() => CurrentOrTestAPI;
}
