/// <summary>
/// Installer for interactive canvas.
/// </summary>
public class InteractiveCanvasInstaller : VBMonoInstaller
{
    /// <inheritdoc/>
    public override void InstallBindings()
    {
        // Base bindings come first, then the canvas component is bound as its interface.
        base.InstallBindings();
        BindFromComponent<IInteractiveCanvas>();
    }
}
