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
    /// <summary>
    /// Looked up when the API is first built: the guid comes from the project controller, which
    /// takes this controller in its constructor.
    /// </summary>
    public IProjectGuidProvider ProjectGuid => _projectGuid ??= (IProjectGuidProvider)Container.Resolve(typeof(IProjectGuidProvider));
    [Zenject.Inject] readonly Zenject.DiContainer Container;
    IProjectGuidProvider _projectGuid;
    public readonly IEventService EventService;
    public readonly IAuthenticationApi MainToken;

    private IEventSourcingApi _testApi;
    private IEventSourcingApi _currentApi;

    public IEventSourcingApi CurrentApi => _currentApi ??= new EventSourcingApi(EventService, ViewService, Callbacks, Debug.LogException, ProjectGuid);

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

    public EventSourcingApiController(IEventService eventService, IViewService viewService, IEventCallbacks callbacks,
        IOfflineMode offlineMode, IMainToken mainToken)
    {
        OfflineMode = offlineMode;
        EventService = eventService;
        ViewService = viewService;
        Callbacks = callbacks;
        MainToken = mainToken;
    }

    public Task AutoStartup() => CurrentOrTestAPI.Startup();

    public IEventSourcingApi Resolve() => CurrentOrTestAPI;
}
