/*
 * Binds this object's settings view component and new application and sound settings view
 * controllers.
 */
using Zenject;

public class ApplicationSettingsViewInstaller : VBMonoInstaller
{
    public override void InstallBindings()
    {
        base.InstallBindings();

        BindFromComponent<IApplicationSettingsView>();
        BindNewInstance<ApplicationSettingsViewController>();
        BindNewInstance<SoundSettingsViewController>();
    }
}
