/*
 * Installs bindings for the login menu scene. After the base bindings it adds a coroutine runner
 * component to this object and binds the scene's login view together with the login, version and
 * data-cleanup controllers.
 */
using UnityEngine;
using Zenject;

public class LoginMenuSceneInstallerPC : VBSceneInstaller
{
    public override void InstallBindings()
    {
        base.InstallBindings();
        BindFromInstance<ICoroutineRunner>(gameObject.AddComponent<CoroutineRunner>());
        BindFromComponent<ILoginView>();
        BindNewInstance<LoginControllerPC>();
        BindNewInstance<ApplicationVersionController>();
        BindNewInstance<ApplicationVersionDeprecationController>();
        BindNewInstance<OldDataCleanupController>();
    }
}
