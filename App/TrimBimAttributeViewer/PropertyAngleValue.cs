/*
 * Base for angle properties; Value renders the stored Angle as text.
 */
using Tekla.Common.Geometry;

namespace TrimBimAttributeViewer
{
  public abstract class PropertyAngleValue : Property
  {
    public Angle Angle { get; protected set; }

    public override string Value => Angle.ToString();
  }
}
