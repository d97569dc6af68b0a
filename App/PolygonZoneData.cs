/*
 * Polygon-shaped work zone: building from polygon create data reuses the WorkZoneData base, then
 * fills in a default name and the height, and editing hands the zone to the shape tools polygon
 * editor.
 */
using UnityEngine;

    public class PolygonZoneData : WorkZoneData
    {
        public override string SelectableType => "Polygon Work Zone";

        public PolygonZoneData()
        {
        }
        
        public PolygonZoneData(string guid, WorkZoneCreatePolygonData createData)
            : base(guid, createData)
        {
            if (Name == null)
                Name = "New Polygon Work Zone";
            // Assigned through the Height setter, so a negative create height is stored as 0.
            Height = createData.Height;
        }

        public override string GetDescriptionInternal()
        {
            return $"Polygon [{Positions.SafeCount()} points]";
        }

        public override void Edit()
        {
            var shapeToolsController = Injector.Resolve<IShapeToolsController>();
            shapeToolsController.EditPoly(this);
        }
    }
