using System.Collections.Generic;

/// <summary>
/// Lists the Brimeto Connect projects, then each opened folder's subfolders and files. A project
/// opens at its root folder.
/// </summary>
public class BrimetoViewController : DataSourceViewController<IBrimetoApi>, IBrimetoViewController
{
    public BrimetoViewController(IBrimetoApi api, IImportBreadCrumb importBreadCrumb) : base(importBreadCrumb, api)
    {
    }

    /// <summary>
    /// Nothing loads until the user is signed in, and a restored breadcrumb takes the place of the
    /// project list.
    /// </summary>
    protected override void Startup()
    {
        if (!Api.Authenticated || ApplyBreadCrumb())
        {
            return;
        }
        AdvanceMenuAsync("Projects", Api.GetProjects, SetProjects);
    }

    public override void AccessFolder(ImportableFolder folder)
    {
        base.AccessFolder(folder);
        AdvanceMenuAsync(folder.Name, () => Api.GetFolderItems(folder.Id), SetFolderItems);
    }

    private static void SetProjects(List<BrimetoProject> projects)
    {
        if (projects == null)
        {
            return;
        }

        foreach (var project in projects)
        {
            CurrentImportables.Add(new ImportableFolder(project.name, project.rootId));
        }
    }

    private static void SetFolderItems(List<BrimetoFolderFile> items)
    {
        if (items == null)
        {
            return;
        }

        foreach (var item in items)
        {
            if (item.IsFolder())
            {
                CurrentImportables.Add(new ImportableFolder(item.name, item.id));
                continue;
            }

            var model = new ImportableModelBrimeto(item.name, item);
            var thumbnail = item.thumbnailUrl.IsNullOrEmpty() ? null : item.thumbnailUrl[0];
            if (!string.IsNullOrEmpty(thumbnail))
            {
                model.SetThumbnail(new BasicApiThumbnail(Api, thumbnail));
            }
            CurrentImportables.Add(model);
        }
    }
}
