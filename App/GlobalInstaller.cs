/*
 * Binds application-wide services into the installer's container. Existing singletons go in under
 * one interface each, while most services go through BindNewInstance as single, non-lazy instances
 * reachable by their interfaces and their own type. Subclasses supply the OAuth token bindings.
 */
using UnityEngine;
using Zenject;


public abstract class GlobalInstaller : VBMonoInstaller
{
    protected abstract void BindOAuthTokens();

    public override void InstallBindings()
    {
        // Registers this container with ContainerInjector before any binding, so static Injector
        // lookups can reach these services.
        base.InstallBindings();

        BindFromInstance<IPointerManager>(PointerManager.Instance);

        BindFromInstance<IKeyInputManager>(KeyInputManager.Instance);

        // The coroutine runner is a new component on this installer's GameObject, so its
        // coroutines live as long as that object.
        BindFromInstance<IGlobalCoroutineRunner>(gameObject.AddComponent<CoroutineRunner>());

        BindNewInstance<AdminMode>();

        BindNewInstance<ConfigApi>();
        
        BindNewInstance<Environments>();

        BindNewInstance<Regions>();

        BindNewInstance<CurrentProjectUserPermissions>();

        BindNewInstance<LorsaniaTenantsAPI>();

        BindNewInstance<TenantSettings>();

        BindNewInstance<TooltipTenantIdProvider>();

        BindNewInstance<CurrentTenantEventSignalR>();
        BindNewInstance<TooltipTenantEventSignalR>();
        BindNewInstance<UnityEventService>();
        BindNewInstance<UnityViewService>();
        BindNewInstance<EventSourcingApiController>();
        BindNewInstance<EventCallbacks>();

        BindNewInstance<OfflineMode>();

        BindNewInstance<ProjectDataController>();
        BindNewInstance<ProjectControllerGuid>();
        BindNewInstance<ProjectControllerData>();

        BindNewInstance<SafeMode>();

        BindNewInstance<SceneManager>();
        
        BindNewInstance<Selection>();

        BindNewInstance<UnityAnalytics>();

        BindNewInstance<VBInstallerEvents>();

        // A static logging switch read from local preferences, defaulting to off; it is set here
        // and is not a binding.
        IEventService.LogEvents = LocalPrefs.Bool.Get("LogEvents", false);

        BindNewInstance<LoginPrefs>();
        BindNewInstance<UserpilotAPI>();

        BindOAuthServer();
        BindOAuthTokens();

        BindNewInstance<AuthTokens>();
        
        BindNewInstance<CloudFilesApi>();
    }

    private void BindOAuthServer()
    {
        BindNewInstance<OAuthServerHttpListener>();
    }
}
