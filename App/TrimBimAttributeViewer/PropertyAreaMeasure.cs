/*
 * Base for area properties held in square meters; Value shows the bare number.
 */
namespace TrimBimAttributeViewer
{
  public abstract class PropertyAreaMeasure : Property
  {
    public double AreaAsSquareMeters { get; protected set; }

    public override string Value => AreaAsSquareMeters.ToString();
  }
}
