/*
 * Base for mass properties held in kilograms; Value leaves out the unit.
 */
namespace TrimBimAttributeViewer
{
  public abstract class PropertyMassMeasure : Property
  {
    public double MassAsKilograms { get; protected set; }

    public override string Value => MassAsKilograms.ToString();
  }
}
