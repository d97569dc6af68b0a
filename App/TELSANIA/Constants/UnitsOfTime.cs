/*
 * Defines the time unit strings, an Options array listing all nine with Use first, and a
 * case-insensitive test for Use. It also builds a seconds-per-unit table that the static
 * constructor fills once before first use.
 */
using System;
using System.Collections.Generic;

namespace TELSANIA.Constants {
  public static class UnitsOfTime {
    public const string Use = "use";
    public const string Second = "second";
    public const string Minute = "minute";
    public const string Hour = "hour";
    public const string Day = "day";
    public const string Week = "week";
    public const string Month = "month";
    public const string Quarter = "quarter";
    public const string Year = "year";

    /// <summary>
    /// Ignores case, so "USE" gives true; null gives false.
    /// </summary>
    public static bool IsUse(string text) {
      return Use.Equals(text, StringComparison.OrdinalIgnoreCase);
    }

    public static readonly string[] Options;

    public static readonly Dictionary<string, double> UnitSeconds;

    static UnitsOfTime() {
      Options = new string[]
      {
      Use,
      Second,
      Minute,
      Hour,
      Day,
      Week,
      Month,
      Quarter,
      Year
      };

      // Use gets no entry, and keys use the default case-sensitive comparer, so looking up "use"
      // or "Hour" fails.
      UnitSeconds = new Dictionary<string, double>();

      UnitSeconds.Add(Second, 1.0);
      UnitSeconds.Add(Minute, 60.0);
      UnitSeconds.Add(Hour, 3600.0);
      // Day equals 8 × Hour, Week 5 × Day, Quarter 3 × Month and Year 4 × Quarter; Month is
      // 20.3125 Days, not a whole number.
      UnitSeconds.Add(Day, 28800.0);
      UnitSeconds.Add(Week, 144000.0);
      UnitSeconds.Add(Month, 585000.0);
      UnitSeconds.Add(Quarter, 1755000.0);
      UnitSeconds.Add(Year, 7020000.0);
    }
  }
}
