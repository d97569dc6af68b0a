/*
 * Folder entries for the import browser that keep the parent ids later needed to build request
 * URLs: a hub keeps none, a project keeps its hub id, and a folder keeps its project id.
 */
using VALVIDEX.Model.Forge.DataManagement;

public class ImportableBimFolder : ImportableFolder
{
    public readonly string ProjectId;

    public ImportableBimFolder(string name, string id, string projectId) : base(name, id)
    {
        ProjectId = projectId;
    }
}

public class ImportableHub : ImportableFolder
{
    public ImportableHub(string name, string id) : base(name, id)
    {
    }
}

public class ImportableProject : ImportableFolder
{
    public readonly string HubId;

    public ImportableProject(string name, string id, string hubId) : base(name, id)
    {
        HubId = hubId;
    }
}
