/*
 * Event payload updating a programme resource; like the create payload it adds JsonIgnore event
 * members to ProgrammeResource and keys on UniqueId with the "update" path.
 */
using System;
using VALVIDEX.Controller;
using TELSANIA.Resources;
using Newtonsoft.Json;

public class ProgrammeResourceUpdateData : ProgrammeResource, IEventData
{
    [JsonIgnore]
    public Feature Feature => Features.Programme;

    [JsonIgnore]
    public virtual string EventType => ProgrammeEventData.Type;

    [JsonIgnore]
    public string EventPath => ProgrammeEventData.Paths.Update;

    [JsonIgnore]
    public string EventBaseKey => IEventExtensions.Join(EventType, ProgrammeEventData.Paths.Resource, EventPath);

    public string BuildKey(string projectId, string objectId)
        => IEventExtensions.Join(new object[] { projectId, EventType, objectId, ProgrammeEventData.Paths.Resource, UniqueId, EventPath });
}
