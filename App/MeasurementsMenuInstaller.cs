/*
 * Holds the two serialized icon textures for measurement items, and an installer that binds that
 * instance so MeasurementsMenuController receives it through its constructor, gated by the Shapes
 * feature.
 */
using UnityEngine;
using Zenject;

[System.Serializable]
public class MeasurementsMenuIcons
{
    [field: SerializeField]
    public Deets.TextureFieldData Distance { get; private set; }
    [field: SerializeField]
    public Deets.TextureFieldData SurfaceArea { get; private set; }
}
public class MeasurementsMenuInstaller : SelectableMenuInstaller<MeasurementsMenuController>
{
    [field: SerializeField]
    public MeasurementsMenuIcons Icons { get; private set; }


    protected override Feature Feature => Features.Shapes;


    public override void InstallBindings()
    {
        base.InstallBindings();

        // The base bindings are installed first, and then the Icons instance from the inspector is
        // bound.
        BindFromInstance(Icons);
    }
}
