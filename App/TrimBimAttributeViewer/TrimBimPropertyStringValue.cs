/*
 * String property set by its constructor; ToString and the debugger view show "name, text".
 */
using System.Diagnostics;

namespace TrimBimAttributeViewer
{
  [DebuggerDisplay("{Name}, {StringValue}")]
  internal class TrimBimPropertyStringValue : PropertyStringValue
  {
    public TrimBimPropertyStringValue(string name, string stringValue)
    {
      Name = name;
      StringValue = stringValue;
    }

    public override string ToString() => $"{Name}, {StringValue}";
  }
}
