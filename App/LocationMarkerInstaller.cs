using Zenject;

public class LocationMarkerInstaller : VBMonoInstaller
{
    public override void InstallBindings()
    {
        base.InstallBindings();

        // Labels view comes from a scene component; its controller is created as a new instance.
        BindFromComponent<ILocationMarkerLabelsView>();
        BindNewInstance<LocationMarkerLabelsController>();
    }
}
