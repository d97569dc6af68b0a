/// <summary>
/// Scene view of a single location marker.
/// </summary>
public interface ILocationMarkerView : IComponent, ISceneSelectable, ISelectable, ITransformableObject, IHasMesh
{
    /// <summary>
    /// The marker data this view shows.
    /// </summary>
    ILocationMarker Marker { get; set; }
    void ApplyTransform(VbTransform transform);
}
