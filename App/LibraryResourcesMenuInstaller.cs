/// <summary>
/// Binds the library resources menu controller to the LibraryResources feature.
/// </summary>
public class LibraryResourcesMenuInstaller : SelectableMenuInstaller<LibraryResourcesMenuController>
{
    protected override Feature Feature => Features.LibraryResources;
}
