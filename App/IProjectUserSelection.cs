using Lorsania.Builder;

/// <summary>
/// The ProjectUserViewItem items in the shared selection.
/// </summary>
public interface IProjectUserSelection : ITypedSelection<ProjectUserViewItem>
{
}
