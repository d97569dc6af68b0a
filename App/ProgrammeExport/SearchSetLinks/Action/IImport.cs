/*
 * Three-phase contract for an import action: Validate runs while reading, then PreApply and Apply
 * run for the accepted changes.
 */
namespace ProgrammeExport.SearchSetLinks.Action
{
  public abstract class IImport
  {
    public abstract void PreApply(Context context);
    public abstract void Apply(Context context);
    public abstract void Validate(Context context);
  }
}
