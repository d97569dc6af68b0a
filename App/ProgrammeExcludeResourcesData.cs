/*
 * Event data excluding a list of resources by ID; its key uses the literal segment "any" where a
 * single resource ID would go, so one key covers the whole list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class ProgrammeExcludeResourcesData : ProgrammeEventData, IEventData
{
    public override string EventPath => ProgrammeEventData.Paths.Exclude;

    [JsonIgnore]
    public string EventBaseKey => IEventExtensions.Join(EventType, ProgrammeEventData.Paths.Resource, EventPath);

    public string BuildKey(string projectId, string objectId)
        => IEventExtensions.Join(projectId, EventType, objectId, ProgrammeEventData.Paths.Resource, "any", EventPath);

    public List<int> ResourceIdList = new List<int>();
}
