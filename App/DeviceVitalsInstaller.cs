/// <summary>
/// Installer file for all the Device and Build Vitals
/// </summary>
public class DeviceVitalsInstaller : VBMonoInstaller
{
    public override void InstallBindings()
    {
        base.InstallBindings();

        // The view comes from a component so both controllers can receive it through their
        // constructors.
        BindFromComponent<IDeviceVitalsView>();
        BindNewInstance<DeviceVitalsController>();
        BindNewInstance<BuildDetailsVitalsController>();
    }
}
