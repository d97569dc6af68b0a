/*
 * Base for double properties; Value uses the default number formatting.
 */
namespace TrimBimAttributeViewer
{
  public abstract class PropertyDoubleValue : Property
  {
    public double DoubleValue { get; protected set; }

    public override string Value => DoubleValue.ToString();
  }
}
