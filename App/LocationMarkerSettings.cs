/// <summary>
/// Holds marker label visibility as an observable setting that starts visible.
/// </summary>
public class LocationMarkerSettings : ILocationMarkerSettings
{
    public EventfulValue<bool> LabelsAreVisible { get; } = new(true);
}
