/*
 * Base for string properties; Value returns the stored string unchanged, null included.
 */
namespace TrimBimAttributeViewer
{
  public abstract class PropertyStringValue : Property
  {
    public string StringValue { get; protected set; }

    public override string Value => StringValue;
  }
}
