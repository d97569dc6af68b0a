/// <summary>
/// Binds the dashboard overlay's items and their saved ordering into a scene installer.
/// </summary>
public static class DashboardInstaller
{
    public static void InstallBindings(VBMonoInstaller installer)
    {
        installer.BindNewInstance<DashboardData>();
        installer.BindNewInstance<DashboardAllItemsPref>();
    }
}
