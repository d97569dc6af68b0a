/*
 * Wraps three Brimeto Connect GET queries: the project list, a folder's items and a file's status.
 * Each query builds its URL from the base address and hands it to GetData, which downloads through
 * the inherited Download and parses the JSON body into the requested type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorsania.Unity;
using Newtonsoft.Json;
using UnityEngine.Networking;

/// <summary>
/// Brimeto Connect queries signed in through the Brimeto identity token. Each query returns null
/// when the download yields nothing.
/// </summary>
public class BrimetoApi : BasicApi, IBrimetoApi
{
    private const string ApiUrl = "https://connect.brimeto.com/api";
    private const string ProjectsUrl = ApiUrl + "/projects";
    /// <summary>
    /// The folder id replaces {0} as given; e.g. id "abc" gives .../folders/abc/items.
    /// </summary>
    private const string FolderItemsUrl = ApiUrl + "/folders/{0}/items";
    private const string ItemStatusUrl = ApiUrl + "/files/{0}/status";

    public BrimetoApi(IBrimetoIdentityToken token) : base(token)
    {
    }

    private async Task<T> GetData<T>(string url) where T : class
    {
        using var webRequest = UnityWebRequest.Get(url);
        var response = await Download(webRequest);
        // A null download becomes a null result without parsing. The using declaration disposes
        // the request only after the body has been read.
        return response == null ? null : JsonConvert.DeserializeObject<T>(response.downloadHandler.text);
    }

    public Task<List<BrimetoProject>> GetProjects() => GetData<List<BrimetoProject>>(ProjectsUrl);

    public Task<List<BrimetoFolderFile>> GetFolderItems(string folderId) =>
        GetData<List<BrimetoFolderFile>>(string.Format(FolderItemsUrl, folderId));

    public Task<BrimetoFileStatus> GetItemStatus(string itemId) =>
        GetData<BrimetoFileStatus>(string.Format(ItemStatusUrl, itemId));
}
