/*
 * Defines the Property root, a name plus a text Value that each subclass supplies, and the
 * millimeter length kind.
 */
namespace TrimBimAttributeViewer
{
  public abstract class Property
  {
    public string Name { get; protected set; }

    public abstract string Value { get; }
  }

  public abstract class PropertyLengthMeasure : Property
  {
    public double LengthAsMillimeters { get; protected set; }

    public override string Value => LengthAsMillimeters.ToString();
  }
}
