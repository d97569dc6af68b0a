/*
 * Registers this object's IGisLayerView component and a new GisLayerViewController in the
 * dependency container.
 */
using UnityEngine;

public class GisLayerViewInstaller : VBMonoInstaller
{
    public override void InstallBindings()
    {
        base.InstallBindings();
        BindFromComponent<IGisLayerView>();
        BindNewInstance<GisLayerViewController>();
    }
}
