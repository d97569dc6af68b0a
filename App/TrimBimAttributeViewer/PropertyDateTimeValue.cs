/*
 * Base for date-time properties; Value formats with DateTime.ToString under the current culture.
 */
using System;

namespace TrimBimAttributeViewer
{
  public abstract class PropertyDateTimeValue : Property
  {
    public DateTime DateTime { get; protected set; }

    public override string Value => DateTime.ToString();
  }
}
