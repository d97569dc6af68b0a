/// <summary>
/// An observable flag for whether location marker labels are visible.
/// </summary>
public interface ILocationMarkerSettings {
   EventfulValue<bool> LabelsAreVisible { get; }
}
