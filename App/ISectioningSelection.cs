/// <summary>
/// The ISectioningTool items in the shared selection.
/// </summary>
public interface ISectioningSelection : ITypedSelection<ISectioningTool>
{
}
