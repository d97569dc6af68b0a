// Stand-in for the Esri ArcGIS Maps SDK: a spatial reference known by its WKID. The stand-in
// projects between WGS84 (4326) and Web Mercator (3857).
namespace Esri.GameEngine.Geometry
{
    public class ArcGISSpatialReference
    {
        public const int WGS84WKID = 4326;
        public const int WebMercatorWKID = 3857;

        public int WKID { get; }
        public string WKText { get; }

        public ArcGISSpatialReference(int wkid)
        {
            WKID = wkid;
            WKText = wkid switch
            {
                WGS84WKID => "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]]",
                WebMercatorWKID => "PROJCS[\"WGS_1984_Web_Mercator_Auxiliary_Sphere\",GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]],PROJECTION[\"Mercator_Auxiliary_Sphere\"],UNIT[\"Meter\",1.0]]",
                _ => $"WKID[{wkid}]"
            };
        }

        public static ArcGISSpatialReference WGS84() => new ArcGISSpatialReference(WGS84WKID);

        public static ArcGISSpatialReference WebMercator() => new ArcGISSpatialReference(WebMercatorWKID);
    }
}
