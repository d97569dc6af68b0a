/// <summary>
/// Adds the programme menu view interface from a component and a new menu bar view controller,
/// after the base bindings.
/// </summary>
public class ProgrammeMenuViewInstaller : VBMonoInstaller
{
    #region ZENJECT

    public override void InstallBindings()
    {
        base.InstallBindings();

        this.BindFromComponent<IProgrammeMenuView>();
        this.BindNewInstance<ProgrammeMenuBarViewController>();
    }
    #endregion
}
