/*
 * Volume property taking cubic meters; ToString and the debugger view append " m^3", e.g. "Fill,
 * 1.5 m^3".
 */
using System.Diagnostics;

namespace TrimBimAttributeViewer
{
  [DebuggerDisplay("{Name}, {VolumeAsCubicMeters} m^3")]
  internal class TrimBimPropertyVolumeMeasure : PropertyVolumeMeasure
  {
    public TrimBimPropertyVolumeMeasure(string name, double volumeAsCubicMeters)
    {
      Name = name;
      VolumeAsCubicMeters = volumeAsCubicMeters;
    }

    public override string ToString() => $"{Name}, {VolumeAsCubicMeters} m^3";
  }
}
