/*
 * Drives a drill-down import browser over the hub, project and folder hierarchy. Startup loads the
 * hub list, and each AccessFolder call picks the next request by the folder's runtime type. It
 * hands a fetch delegate and a setter to AdvanceMenuAsync. The setters turn each returned listing
 * into importable entries in the shared CurrentImportables collection, carrying the hub or project
 * id forward so deeper requests can be built. File versions are fetched separately and
 * asynchronously, tracked by CurrentlyLoadingFiles.
 */
using System.Collections.Generic;
using VALVIDEX.Model.Forge.DataManagement;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;

public interface IBim360ViewController : IDataSourceViewController
{
}

public class Bim360ViewController : DataSourceViewController<IBim360Api>, IBim360ViewController
{
    public Bim360ViewController(IBim360Api api, IImportBreadCrumb importBreadCrumb) : base(importBreadCrumb, api)
    {
    }

    protected override void Startup()
    {
        // Nothing is loaded when the api is not authenticated, or when ApplyBreadCrumb returns
        // true.
        if (!Api.Authenticated || ApplyBreadCrumb())
        {
            return;
        }
        AdvanceMenuAsync("Hubs", GetHubs, SetHubs);
    }

    public override void AccessFolder(ImportableFolder folder)
    {
        base.AccessFolder(folder);

        // The three folder types each derive directly from ImportableFolder, so the order of the
        // cases does not affect matching.
        switch (folder)
        {
            case ImportableHub hub:
                // Load all projects based on this hub id
                AdvanceMenuAsync(hub.Name, () => GetProjects(hub.Id), projects => SetProjects(hub.Id, projects));
                break;
            case ImportableProject project:
                // Load all top folders based on this project id
                AdvanceMenuAsync(project.Name, () => GetTopFolders(project.HubId, project.Id), folders => SetTopFolders(project.Id, folders));
                break;
            // Subfolders found in contents are also ImportableBimFolder entries, so opening one
            // repeats this case with the same project id. This lets the browser descend to any
            // depth.
            case ImportableBimFolder bimFolder:
                // Load all contents based on this top folder
                AdvanceMenuAsync(bimFolder.Name, () => GetFolderContents(bimFolder.ProjectId, bimFolder.Id), contents => SetFolderContents(bimFolder.ProjectId, contents));
                break;
            default:
                Debug.Log("Unknown Bim360 folder type accessed.");
                break;
        }
    }

    private static async Task<Hubs> GetHubs()
    {
        return await Api.GetHubs();
    }

    private static void SetHubs(Hubs hubs)
    {
        // A null listing adds nothing to the menu. The other setters follow the same rule.
        if (hubs == null) return;
        foreach (var hub in hubs)
        {
            ImportableHub importableHub = new ImportableHub(hub.GetName(), hub.GetId());
            CurrentImportables.Add(importableHub);
        }
    }

    private static async Task<Projects> GetProjects(string hubId)
    {
        return await Api.GetProjects(hubId);
    }

    private static void SetProjects(string hubId, Projects projects)
    {
        if (projects == null) return;
        foreach (var project in projects)
        {
            ImportableProject importableBimProject = new ImportableProject(project.GetName(), project.GetId(), hubId);
            CurrentImportables.Add(importableBimProject);
        }
    }

    private static async Task<Folders> GetTopFolders(string hubId, string projectId)
    {
        return await Api.GetTopFolders(hubId, projectId);
    }

    private static void SetTopFolders(string projectId, Folders folders)
    {
        if (folders == null) return;
        foreach (var folder in folders)
        {
            AddFolder(folder.GetName(), folder.GetId(), projectId);
        }
    }

    private static void AddFolder(string name, string id, string projectId)
    {
        var importableBimFolder = new ImportableBimFolder(name, id, projectId);
        CurrentImportables.Add(importableBimFolder);
    }

    private static async Task<Contents> GetFolderContents(string projectId, string folderId)
    {
        return await Api.GetFolderContents(projectId, folderId);
    }

    private static void SetFolderContents(string projectId, Contents contents)
    {
        if (contents == null) return;
        foreach (var item in contents)
        {
            // Folders become navigable entries. Everything else is treated as a file and resolved
            // through its version list.
            if (item.IsFolder())
            {
                AddFolder(item.GetName(), item.GetId(), projectId);
            }
            else
            {
                CreateFileItem(projectId, item.GetName(), item.GetId());
            }
        }
    }

    private static async void CreateFileItem(string projectId, string itemName, string itemId)
    {
        // The id is registered before the request. After the await, the result is used only if the
        // id is still registered, so a request whose id was removed in the meantime adds nothing.
        CurrentlyLoadingFiles.Add(itemId);
        var itemVersions = await Api.GetItemVersions(projectId, itemId);
        if (itemVersions == null || !CurrentlyLoadingFiles.Contains(itemId))
        {
            return;
        }
        CurrentlyLoadingFiles.Remove(itemId);
        var importableModel = new ImportableModelBim(itemName, new VersionInfo(itemVersions));
        CurrentImportables.Add(importableModel);

        // A thumbnail is attached only when the current version supplies a non-empty href.
        string thumbnail = importableModel.CurrentVersion.GetThumbnailHref();
        if (string.IsNullOrEmpty(thumbnail))
        {
            return;
        }
        importableModel.SetThumbnail(new BasicApiThumbnail(Api, thumbnail));
    }
}
