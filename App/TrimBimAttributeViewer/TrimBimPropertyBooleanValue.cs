/*
 * Boolean property set by its constructor; ToString and the debugger view read "name, True" or
 * "name, False".
 */
using System.Diagnostics;

namespace TrimBimAttributeViewer
{
  [DebuggerDisplay("{Name}, {BooleanValue}")]
  internal class TrimBimPropertyBooleanValue : PropertyBooleanValue
  {
    public TrimBimPropertyBooleanValue(string name, bool value)
    {
      Name = name;
      BooleanValue = value;
    }

    public override string ToString() => $"{Name}, {BooleanValue}";
  }
}
