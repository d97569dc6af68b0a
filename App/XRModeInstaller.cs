/*
 * Binds the XR mode pieces for a scene: the scene's IXRPlayer component and new instances of the
 * drop zone, selection, controllers and shared data.
 */
using Zenject;

public class XRModeInstaller : VBMonoInstaller
{
    public override void InstallBindings()
    {
        BindFromComponent<IXRPlayer>();
        BindNewInstance<XRModeSceneDropZoneController>();
        BindNewInstance<XRModeSelection>();
        BindNewInstance<XRModeSelectionController>();
        BindNewInstance<XRModeController>();
        BindNewInstance<XRModeData>();
    }
}
