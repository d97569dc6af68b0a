/*
 * Registers the demo menu controller with no feature. For the demo scene, it adds the base,
 * tooltip and keyboard selection bindings, then binds DemoMenuData from a scene component so the
 * controller can receive it.
 */
using UnityEngine;
using Zenject;

public class DemoMenuInstaller : SelectableMenuInstaller<DemoMenuController>
{
    protected override Feature Feature => null;

    public static void InstallSceneBindings(VBMonoInstaller installer)
    {
        installer.BindFromComponent<DemoMenuData>();
    }
}
        
/// <summary>
/// This sceneinstaller gets attached to the DemoMenu Scene
/// </summary>
public class DemoMenuSceneInstaller : VBSceneInstaller
{
	public override void InstallBindings()
	{
		base.InstallBindings();

        BindFromComponent<ITooltipSystemView>();

        BindNewInstance<KeyboardSelectionTypeController>();
		DemoMenuInstaller.InstallSceneBindings(this);
	}
}
