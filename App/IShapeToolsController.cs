/// <summary>
/// Declares edit calls for box, cylinder and polygon zones, paths, and distance and surface-area
/// measurements.
/// </summary>
public interface IShapeToolsController
{
    void EditBox(BoxZoneData zoneData);
    void EditCylinder(CylinderZoneData zoneData);
    void EditPoly(PolygonZoneData zoneData);
    void EditPath(PathData data);
    void EditDistance(DistanceMeasurementData distanceData);
    void EditSurfaceArea(SurfaceAreaMeasurementData surfaceAreaData);
}
