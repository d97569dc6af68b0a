/*
 * Area property filled once by its constructor; unlike Value, ToString and the debugger view
 * append the m^2 unit.
 */
using System.Diagnostics;

namespace TrimBimAttributeViewer
{
  [DebuggerDisplay("{Name}, {AreaAsSquareMeters} m^2")]
  internal class TrimBimPropertyAreaMeasure : PropertyAreaMeasure
  {
    public TrimBimPropertyAreaMeasure(string name, double areaAsSquaredMeters)
    {
      Name = name;
      AreaAsSquareMeters = areaAsSquaredMeters;
    }

    public override string ToString() => $"{Name}, {AreaAsSquareMeters} m^2";
  }
}
