// Stand-in for the Esri ArcGIS Maps SDK: the view of a map. It converts between geographic
// positions and universe space (see Geodesy) and reports a draw status; with no tiles to fetch,
// a draw started by a change of the map completes on the next frame.
using System;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Esri.GameEngine.Geometry;
using Esri.GameEngine.Map;
using Esri.GameEngine.MapView;
using Esri.HPFramework;
using Unity.Mathematics;

namespace Esri.GameEngine.View
{
    public class ArcGISView
    {
        public ArcGISMap Map { get; }

        public ArcGISSpatialReference SpatialReference => Map.MapType == ArcGISMapType.Local ? ArcGISSpatialReference.WebMercator() : ArcGISSpatialReference.WGS84();

        public ArcGISDrawStatus DrawStatus { get; private set; } = ArcGISDrawStatus.Completed;

        public string AttributionText { get; private set; } = string.Empty;

        public event Action<ArcGISDrawStatus> DrawStatusChanged;
        public event Action AttributionChanged;

        public ArcGISView(ArcGISMap map)
        {
            Map = map;
        }

        public static implicit operator bool(ArcGISView view) => !ReferenceEquals(view, null);

        /// <summary>Universe position to a WGS84 point.</summary>
        public ArcGISPoint WorldToGeographic(double3 universePosition) => Geodesy.UniverseToGeographic(universePosition, Map.MapType);

        /// <summary>Geographic point to universe position.</summary>
        public double3 GeographicToWorld(ArcGISPoint point) => Geodesy.GeographicToUniverse(point, Map.MapType);

        /// <summary>The local east-up-north frame at a universe position, as a universe-from-local matrix.</summary>
        public double4x4 GetENUReference(double3 universePosition) => HPMath.Affine(Geodesy.EnuRotation(universePosition, Map.MapType), universePosition);

        internal void SetDrawStatus(ArcGISDrawStatus status)
        {
            if (DrawStatus == status) return;
            DrawStatus = status;
            DrawStatusChanged?.Invoke(status);
        }

        internal void SetAttributionText(string text)
        {
            if (AttributionText == text) return;
            AttributionText = text;
            AttributionChanged?.Invoke();
        }
    }
}
