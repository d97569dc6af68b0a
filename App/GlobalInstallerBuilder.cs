/*
 * Installs app-wide Zenject bindings that last from launch to close. InstallBindings first binds
 * the three serialized assets as shared instances, then runs the base installer, and then adds
 * settings, the tiles layer, and the PC and dev services. BindOAuthTokens overrides a base hook
 * and calls the virtual BindLicense before it binds the token types, so subclasses can extend
 * licensing there.
 */
using Zenject;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Lorsania.Builder;
using UnityEngine;

/// <summary>
/// A list of global (spans from app launch to close) dependencies and services.
/// </summary>
public class GlobalInstallerBuilder : GlobalInstaller
{
    [SerializeField]
    protected AssetReferencesPC _assetReferences;

    [SerializeField]
    protected InbuiltModels _inbuiltModels;

    [SerializeField]
    protected ProjectSceneInstallerSource _projectSceneInstallerSource;

    public override void InstallBindings()
    {
        // Binding through the interface type registers the instance under that interface and every
        // interface it extends, such as IAssetReferences, all as one single instance.
        Container.BindInterfacesAndSelfTo<IAssetReferencesPC>().FromInstance(_assetReferences).AsSingle();
        Container.BindInterfacesAndSelfTo<IInbuiltModels>().FromInstance(_inbuiltModels).AsSingle();
        Container.BindInterfacesAndSelfTo<IProjectInstallerSource>().FromInstance(_projectSceneInstallerSource).AsSingle();

        base.InstallBindings();

        BindNewInstance<ApplicationSettingsController>();
        BindNewInstance<Google3dTilesLayer>();
        BindForPC();
    }

    /// <inheritdoc/>
    protected override void BindOAuthTokens()
    {
        BindLicense();
        BindNewInstance<AADToken>();
        BindNewInstance<ThreeLeggedToken>();
        BindNewInstance<BrimetoIdentityToken>();
    }

    public virtual void BindLicense()
    {
        BindNewInstance<Licensing>();
        BindNewInstance<LicenseAlertControllerPC>();
    }

    private void BindForPC()
    {
        // Binds the existing DeleteManager singleton rather than letting the container construct a
        // new one.
        BindFromInstance<IDeleteManager>(DeleteManager.Instance);
        BindNewInstance<ApplicationPreferences>();
        BindNewInstance<ApplicationVersioning>();
        BindNewInstance<ModifierKeysInput>();
        BindNewInstance<ObjectRegistry>();
        BindNewInstance<OSKController>();
        BindNewInstance<ProjectControllerPC>();
        BindNewInstance<ProjectLoadingScreenTips>();
        BindNewInstance<ProjectLoadingScreenScaler>();
        BindNewInstance<ProjectUsersUtilities>();
        BindNewInstance<ThemeController>();
        BindNewInstance<LorsaniaFoldersBuilder>();
        BindDev();
    }

    private void BindDev()
    {
        BindNewInstance<DevConsoleController>();
        BindNewInstance<DevConsoleLog>();
        BindNewInstance<LogToNotification>();
        // Instantiates the DevConsoleView prefab from the asset references and binds its
        // IDevConsoleView component once, as a single instance.
        Container.Bind<IDevConsoleView>().FromComponentInNewPrefab(_assetReferences.DevConsoleView).AsSingle();
    }
}
