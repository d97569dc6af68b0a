/*
 * Async browsing down a data hierarchy: hubs, then a hub's projects, its top folders, folder
 * contents, and an item's versions. Each call takes ids from the level above.
 */
using VALVIDEX.Controller;
using VALVIDEX.Model.Forge.DataManagement;
using System.Threading.Tasks;
using UnityEngine.Events;

public interface IBim360Api : IBasicApi {
   Task<Hubs> GetHubs();
   Task<Projects> GetProjects(string hubId);
   Task<Folders> GetTopFolders(string hubId, string projectId);
   Task<Contents> GetFolderContents(string projectId, string folderId);
   Task<Versions> GetItemVersions(string projectId, string itemId);
}
