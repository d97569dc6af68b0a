// Stand-in for the Esri ArcGIS Maps SDK: the map a view shows (global or local).
namespace Esri.GameEngine.Map
{
    public enum ArcGISMapType
    {
        Global,
        Local
    }

    public class ArcGISMap
    {
        public ArcGISMapType MapType { get; set; }

        public ArcGISMap(ArcGISMapType mapType)
        {
            MapType = mapType;
        }
    }
}
