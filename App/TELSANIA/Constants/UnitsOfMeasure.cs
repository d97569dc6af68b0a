/*
 * Defines the unit-of-measure strings as constants and an Options array of all eight. IndexOf maps
 * a unit string to its position in that array.
 */
using System;

namespace TELSANIA.Constants {
  public static class UnitsOfMeasure {
    public const string Lnm = "ln m";
    public const string M2 = "m2";
    public const string M3 = "m3";
    public const string No = "no";
    public const string Tonne = "tonne";
    public const string Units = "units";
    public const string Metres = "Metres";
    public const string Degrees = "Degrees";

    public static readonly string[] Options = new string[] {
        Lnm,
        M2,
        M3,
        No,
        Tonne,
        Units,
        Metres,
        Degrees,
    };

    /// <summary>
    /// Matching is exact and case-sensitive, so "m3" gives 2 while "M3" gives -1; null or unknown
    /// text also gives -1.
    /// </summary>
    public static int IndexOf(string option) {
      return Array.IndexOf(Options, option);
    }
  }
}
