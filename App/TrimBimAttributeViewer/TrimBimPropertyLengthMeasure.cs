/*
 * Length property taking millimeters; ToString and the debugger view append " mm", e.g. name Width
 * with 250 gives "Width, 250 mm".
 */
using System.Diagnostics;

namespace TrimBimAttributeViewer
{
  [DebuggerDisplay("{Name}, {LengthAsMillimeters} mm")]
  internal class TrimBimPropertyLengthMeasure : PropertyLengthMeasure
  {
    public TrimBimPropertyLengthMeasure(string name, double lengthAsMillimeters)
    {
      Name = name;
      LengthAsMillimeters = lengthAsMillimeters;
    }

    public override string ToString() => $"{Name}, {LengthAsMillimeters} mm";
  }
}
