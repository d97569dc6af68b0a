/*
 * Passes the shared selection to TypedSelection, typed to ResourceData items.
 */
using TELSANIA.Resources;

public class ResourceDataSelection : TypedSelection<ResourceData>, IResourceDataSelection
{
  public ResourceDataSelection(ISelection selection) : base(selection) { }
}
