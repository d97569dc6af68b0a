/*
 * Wraps a selection as a TypedSelection of ISectioningTool, adding no members of its own.
 */
using Deets;

public class SectioningSelection : TypedSelection<ISectioningTool>, ISectioningSelection
{
  public SectioningSelection(ISelection selection) : base(selection)
  {
  }
}
