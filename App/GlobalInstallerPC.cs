/*
 * Binds LicensesPC before the base licensing bindings of the global installer.
 */
using Zenject;

public class GlobalInstallerPC : GlobalInstallerBuilder
{
    public override void BindLicense()
    {
        BindNewInstance<LicensesPC>();
        base.BindLicense();
    }
}
