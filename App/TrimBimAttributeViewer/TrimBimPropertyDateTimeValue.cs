/*
 * Date-time property set once in the constructor; ToString and the debugger view join the name and
 * the timestamp.
 */
using System;
using System.Diagnostics;

namespace TrimBimAttributeViewer
{
  [DebuggerDisplay("{Name}, {DateTime}")]
  internal class TrimBimPropertyDateTimeValue : PropertyDateTimeValue
  {
    public TrimBimPropertyDateTimeValue(string name, DateTime dateTime)
    {
      Name = name;
      DateTime = dateTime;
    }

    public override string ToString() => $"{Name}, {DateTime}";
  }
}
