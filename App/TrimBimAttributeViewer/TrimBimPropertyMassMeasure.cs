/*
 * Mass property taking kilograms; ToString and the debugger view append " kg", while the inherited
 * Value stays unitless.
 */
using System.Diagnostics;

namespace TrimBimAttributeViewer
{
  [DebuggerDisplay("{Name}, {MassAsKilograms} kg")]
  internal class TrimBimPropertyMassMeasure : PropertyMassMeasure
  {
    public TrimBimPropertyMassMeasure(string name, double massAsKilograms)
    {
      Name = name;
      MassAsKilograms = massAsKilograms;
    }

    public override string ToString() => $"{Name}, {MassAsKilograms} kg";
  }
}
