/*
 * Installs bindings for the project menu scene. After the base bindings it binds views and map
 * components that already exist in the scene. It then creates the controllers and services for
 * projects, users, coordinate reference system lookup, GIS raycasting and conversion, and error
 * and toast notices.
 */
using Zenject;

public class ProjectMenuSceneInstallerPC : VBSceneInstaller
{
    public override void InstallBindings()
    {
        base.InstallBindings();

        BindFromComponent<IAddProjectUserField>();
        BindFromComponent<IFolderLocationPopup>();
        BindFromComponent<INamedResources>();
        BindFromComponent<IProjectLocationMapPC>();
        BindFromComponent<IProjectLocationMapController>();
        BindFromComponent<IProjectUsersView>();
        BindFromComponent<IProjectMenuView>();
        BindFromComponent<IProjectMenuLoadingPanel>();
        BindFromComponent<ITooltipSystemView>();

        BindNewInstance<ConnectionError>();
        BindNewInstance<CRSApi>();
        BindNewInstance<CRSLookupController>();
        BindNewInstance<ProjectMenuControllerPC>();
        BindNewInstance<ProjectMenuExitController>();
        BindNewInstance<VALVIDEX.Placement.ArcGisRaycaster>();
        BindNewInstance<GisCoordinateConverter>();
        BindNewInstance<VCRedistErrorHandler>();
        BindNewInstance<TenantAlerter>();
        BindNewInstance<Toast>();

        // Hands loading-screen binding to a static helper on ProjectSceneInstallerPC and passes
        // this scene's container to it.
        ProjectSceneInstallerPC.TryBindProjectLoadingScreen(Container);
    }
}
