using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Project, folder and file queries for Brimeto Connect.
/// </summary>
public interface IBrimetoApi : IBasicApi
{
    Task<List<BrimetoProject>> GetProjects();
    Task<List<BrimetoFolderFile>> GetFolderItems(string folderId);
    Task<BrimetoFileStatus> GetItemStatus(string itemId);
}
