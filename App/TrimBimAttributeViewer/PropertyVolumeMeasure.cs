/*
 * Base for volume properties held in cubic meters; Value leaves out the unit.
 */
namespace TrimBimAttributeViewer
{
  public abstract class PropertyVolumeMeasure : Property
  {
    public double VolumeAsCubicMeters { get; protected set; }

    public override string Value => VolumeAsCubicMeters.ToString();
  }
}
