/*
 * Conversion factors, unit symbol strings, and the choice between metric, imperial and US
 * customary units.
 */
namespace LocalisationUnits
{
    public static class Constants
    {
        #region  constants related to the units conversion algorithms.

        /// <summary>
        /// For example, 12 in × 0.0254 = 0.3048 m, which equals MetresPerFoot.
        /// </summary>
        public const double MetresPerInch = 0.0254;
        public const double MetresPerFoot = 0.3048;
        /// <summary>
        /// For example, 2 m² is 2 × 10.7639 = 21.5278 ft².
        /// </summary>
        public const double SquareFeetPerSquareMetre = 10.7639;

        #endregion constants related to the units conversion algorithms.

        #region  units definitions.

        public const string Meters = "m";
        public const string Feet = "ft";
        public const string Inches = "in";

        #endregion units definitions.
    }

    public enum Options
    {
        Metric,
        Imperial,
        [System.ComponentModel.Description("US Customary")]
        Freedom
    }
}
