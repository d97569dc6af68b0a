/*
 * Base for integer properties, exposing IntValue and its text form.
 */
namespace TrimBimAttributeViewer
{
  public abstract class PropertyIntValue : Property
  {
    public int IntValue { get; protected set; }

    public override string Value => IntValue.ToString();
  }
}
