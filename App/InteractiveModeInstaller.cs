/// <summary>
/// Binds the car and character interactives from components and creates new instances of the
/// drop-zone, selection and menu controllers plus the shared menu data.
/// </summary>
public class InteractiveModeInstaller : VBMonoInstaller
{
    public override void InstallBindings()
    {
        BindFromComponent<IInteractiveCar>();
        BindFromComponent<IInteractiveCharacter>();
        BindNewInstance<InteractiveSceneDropZoneController>();
        BindNewInstance<InteractiveModeSelection>();
        BindNewInstance<InteractiveModeSelectionController>();
        BindNewInstance<InteractiveMenuData>();
        BindNewInstance<InteractiveMenuController>();
    }
}
