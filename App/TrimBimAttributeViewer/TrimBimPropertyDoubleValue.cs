/*
 * Double property set by its constructor; ToString and the debugger view join the name and the
 * number with a comma.
 */
using System.Diagnostics;

namespace TrimBimAttributeViewer
{
  [DebuggerDisplay("{Name}, {DoubleValue}")]
  internal class TrimBimPropertyDoubleValue : PropertyDoubleValue
  {
    public TrimBimPropertyDoubleValue(string name, double doubleValue)
    {
      Name = name;
      DoubleValue = doubleValue;
    }

    public override string ToString() => $"{Name}, {DoubleValue}";
  }
}
