/*
 * Passes the shared selection to TypedSelection, typed to ProgrammeResource items.
 */
using TELSANIA.Resources;

public class ProgrammeResourceSelection : TypedSelection<ProgrammeResource>, IProgrammeResourceSelection
{
  public ProgrammeResourceSelection(ISelection selection) : base(selection) { }
}
