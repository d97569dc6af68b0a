/*
 * Binds the ISkyboxView component and a new SkyboxViewController instance, after the base
 * bindings.
 */
using VALVIDEX;

public class SkyboxViewsInstaller : VBMonoInstaller
{
    public override void InstallBindings()
    {
        base.InstallBindings();

        BindFromComponent<ISkyboxView>();
        BindNewInstance<SkyboxViewController>();
    }
}
