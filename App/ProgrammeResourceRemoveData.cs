/*
 * Event data removing a programme resource by ID; IsRemoved defaults to true, and its key is built
 * from the resource ID and the "remove" path.
 */
using Newtonsoft.Json;

public class ProgrammeResourceRemoveData : ProgrammeEventData, IEventData
{
    public int ResourceID;
    public bool IsRemoved = true;

    public ProgrammeResourceRemoveData()
    { }

    public ProgrammeResourceRemoveData(int resourceID, bool isRemoved = true)
    {
        ResourceID = resourceID;
        IsRemoved = isRemoved;
    }

    /// <summary>
    /// Inherits the "programme" event type from the base, so its key reads projectId, programme,
    /// objectId, resource, ResourceID, remove.
    /// </summary>
    public override string EventPath => Paths.Remove;

    [JsonIgnore]
    public string EventBaseKey => IEventExtensions.Join(EventType, ProgrammeEventData.Paths.Resource, EventPath);

    public string BuildKey(string projectId, string objectId)
        => IEventExtensions.Join(new object[] { projectId, EventType, objectId, ProgrammeEventData.Paths.Resource, ResourceID, EventPath });
}
