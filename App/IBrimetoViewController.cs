/// <summary>
/// Browses Brimeto Connect projects, folders and files for import.
/// </summary>
public interface IBrimetoViewController : IDataSourceViewController
{
}
