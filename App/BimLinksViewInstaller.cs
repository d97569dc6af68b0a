/// <summary>
/// Binds the IBimLinksView component and a new instance of each of the IFC, manual and search-set
/// link controllers.
/// </summary>
public class BimLinksViewInstaller : VBMonoInstaller
{
    public override void InstallBindings()
    {
        base.InstallBindings();

        BindFromComponent<IBimLinksView>();
        BindNewInstance<IfcBimLinksViewController>();
        BindNewInstance<ManualBimLinksViewController>();
        BindNewInstance<SearchSetBimLinksViewController>();
    }
}
