/// <summary>
/// Places a location marker by setting its transform.
/// </summary>
public interface ILocationMarkerPlacementController {
   void SetMarkerTransform(ILocationMarker marker, VbTransform transform);
}
