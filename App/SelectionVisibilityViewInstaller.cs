/// <summary>
/// Adds base bindings, then binds the view component and a new SelectionVisibilityViewController.
/// </summary>
public class SelectionVisibilityViewInstaller : VBMonoInstaller
{
    public override void InstallBindings()
    {
        base.InstallBindings();

        BindFromComponent<ISelectionVisibilityView>();
        BindNewInstance<SelectionVisibilityViewController>();
    }
}
