/*
 * Base for boolean properties; Value gives the bool's text form.
 */
namespace TrimBimAttributeViewer
{
  public abstract class PropertyBooleanValue : Property
  {
    public bool BooleanValue { get; protected set; }

    public override string Value => BooleanValue.ToString();
  }
}
