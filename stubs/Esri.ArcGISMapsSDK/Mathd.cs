// Stand-in for the Esri ArcGIS Maps SDK: double-precision helpers.
namespace Esri.ArcGISMapsSDK.Utils.Math
{
    public static class Mathd
    {
        /// <summary>True when a and b differ by less than a relative epsilon (absolute near zero).</summary>
        public static bool Approximately(double a, double b)
        {
            return System.Math.Abs(b - a) < System.Math.Max(1e-6 * System.Math.Max(System.Math.Abs(a), System.Math.Abs(b)), double.Epsilon * 8);
        }
    }
}
