/*
 * Angle property built from a name and an Angle; ToString and the debugger view both show them as
 * "name, angle".
 */
using System.Diagnostics;

using Tekla.Common.Geometry;

namespace TrimBimAttributeViewer
{
  [DebuggerDisplay("{Name}, {Angle}")]
  internal class TrimBimPropertyAngleValue : PropertyAngleValue
  {
    public TrimBimPropertyAngleValue(string name, Angle angle)
    {
      Name = name;
      Angle = angle;
    }

    public override string ToString() => $"{Name}, {Angle}";
  }
}
