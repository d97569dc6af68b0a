/*
 * Fetches hub, project, folder, folder-content and item-version listings from the remote project
 * and data endpoints and returns them as typed groups. Each public method fills a URL template
 * with ids and then calls GetData, which downloads and parses the response. Hubs, projects and top
 * folders are also sorted by name in GetSortedData. Folder contents are sorted folders-first in
 * GetSortedContents, and versions keep the order they arrive in. A null parse result is returned
 * to the caller as null.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using VALVIDEX.Model.Forge.DataManagement;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using Lorsania.Unity;

public interface IBim360Api : IBasicApi
{
    Task<Hubs> GetHubs();
    Task<Projects> GetProjects(string hubId);
    Task<Folders> GetTopFolders(string hubId, string projectId);
    Task<Contents> GetFolderContents(string projectId, string folderId);
    Task<Versions> GetItemVersions(string projectId, string itemId);
}

public class Bim360Api : BasicApi, IBim360Api
{
    /// <summary>
    /// Placeholder tokens that the public methods swap for real ids with string.Replace.
    /// </summary>
    private const string HubIdIndex = ":hub_id";
    private const string ProjectIdIndex = ":project_id";
    private const string FolderIdIndex = ":folder_id";
    private const string ItemIdIndex = ":item_id";
    private const string ProjectUrl = "https://developer.api.autodesk.com/project/v1";
    /// <summary>
    /// The query filter limits the hub listing to hubs whose extension type matches the given
    /// value.
    /// </summary>
    private const string HubsUrl = ProjectUrl + "/hubs" + "?filter[extension.type]=hubs:autodesk.bim360:Account";
    private const string ProjectsUrl = ProjectUrl + "/hubs" + "/" + HubIdIndex + "/" + "projects";
    private const string TopFoldersUrl = ProjectUrl + "/hubs" + "/" + HubIdIndex + "/" + "projects" + "/" + ProjectIdIndex + "/" + "topFolders";
    private const string DataUrl = "https://developer.api.autodesk.com/data/v1";
    private const string FolderContentsUrl = DataUrl + "/" + "projects/" + ProjectIdIndex + "/" + "folders" + "/" + FolderIdIndex + "/" + "contents";
    private const string UrlTemplate = "https://developer.api.autodesk.com/data/v1" + "/" + "projects/" + ProjectIdIndex + "/" + "items" + "/" + ItemIdIndex + "/" + "versions";

    public Bim360Api(IThreeLeggedToken token) : base(token)
    {
    }

    /// <summary>
    /// Issues a GET on the URL and disposes of the request when done. It builds a new T from the
    /// downloaded dictionary, or returns null when DownloadDictionary returns null.
    /// </summary>
    private async Task<T> GetData<T, Titem>(string url) where T : BaseGroup<T, Titem>, new() where Titem : BaseItem<Titem>, new()
    {
        using var webRequest = UnityWebRequest.Get(url);
        var dictionary = await DownloadDictionary(webRequest);
        return dictionary == null ? null : new T().From(dictionary);
    }

    private async Task<T> GetSortedData<T, Titem>(string url) where T : BaseGroup<T, Titem>, new() where Titem : BaseItem<Titem>, new()
    {
        // A failed download yields a null group, which is passed on as a null result.
        var group = await GetData<T, Titem>(url);
        if (group == null) return null;
        // Copies the group's items into a list so they can be sorted, then rebuilds the group from
        // the sorted list with From.
        var list = new List<Titem>(group.Count);
        list.AddRange(group);
        list.Sort((x, y) => x.GetName().CompareTo(y.GetName()));
        return group.From(list);
    }

    private async Task<Contents> GetSortedContents(string url)
    {
        var contents = await GetData<Contents, Content>(url);
        if (contents == null) return null;
        var list = new List<Content>(contents.Count);
        list.AddRange(contents);
        // Folders go before non-folders, and items of the same kind are ordered by name. For
        // example folder "z", file "a", folder "b" becomes folder "b", folder "z", file "a".
        list.Sort((x, y) => x.IsFolder() != y.IsFolder() ?
                                x.IsFolder() ? -1 : 1 :
                                x.GetName().CompareTo(y.GetName()));
        return contents.From(list);
    }

    public async Task<Hubs> GetHubs()
    {
        return await GetSortedData<Hubs, Hub>(HubsUrl);
    }

    public async Task<Projects> GetProjects(string hubId)
    {
        return await GetSortedData<Projects, Project>(ProjectsUrl.Replace(HubIdIndex, hubId));
    }

    public async Task<Folders> GetTopFolders(string hubId, string projectId)
    {
        return await GetSortedData<Folders, Folder>(TopFoldersUrl.Replace(HubIdIndex, hubId).Replace(ProjectIdIndex, projectId));
    }

    public async Task<Contents> GetFolderContents(string projectId, string folderId)
    {
        return await GetSortedContents(FolderContentsUrl.Replace(ProjectIdIndex, projectId).Replace(FolderIdIndex, folderId));
    }

    public async Task<Versions> GetItemVersions(string projectId, string itemId)
    {
        // Versions are returned in the order received, without sorting.
        return await GetData<Versions, Version>(UrlTemplate.Replace(ProjectIdIndex, projectId).Replace(ItemIdIndex, itemId));
    }
}
