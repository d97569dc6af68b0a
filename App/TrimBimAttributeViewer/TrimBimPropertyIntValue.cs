/*
 * Integer property set by its constructor; ToString and the debugger view show "name, value".
 */
using System.Diagnostics;

namespace TrimBimAttributeViewer
{
  [DebuggerDisplay("{Name}, {IntValue}")]
  internal class TrimBimPropertyIntValue : PropertyIntValue
  {
    public TrimBimPropertyIntValue(string name, int intValue)
    {
      Name = name;
      IntValue = intValue;
    }

    public override string ToString() => $"{Name}, {IntValue}";
  }
}
