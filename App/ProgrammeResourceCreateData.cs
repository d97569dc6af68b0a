/*
 * Event payload adding a resource to the programme, seeded from catalogue data and an optional
 * task. Because it extends ProgrammeResource rather than ProgrammeEventData, it implements the
 * event members itself; they are marked JsonIgnore so only resource fields are serialized. Its key
 * places the resource's UniqueId between the "resource" segment and the "new" path.
 */
using System;
using VALVIDEX.Controller;
using TELSANIA.Resources;
using Newtonsoft.Json;

public class ProgrammeResourceCreateData : ProgrammeResource, IEventData
{
    public ProgrammeResourceCreateData()
    { }

    /// <summary>
    /// Copies the catalogue resource data and dates the resource to the task's start and finish;
    /// with no task (none active) the dates are left unset.
    /// </summary>
    public ProgrammeResourceCreateData(ResourceData data, ProgrammeTask task)
    {
        Guid = data.Guid;
        Name = data.Name;
        Group = data.Group;
        Discipline = data.Discipline;
        Type = data.Type;
        Dates = new ResourceDates(task?.StartDateTime, task?.FinishDateTime, ResourceDateMode.Task);
        // A new resource starts with an allocation of 1.
        Allocation = new ResourceAllocation(1);
        Plant = new ResourcePlant(data);
        Cost = new ResourceCost(data.Cost);
        Fuel = new ResourceFuel(data.Fuel);
        Production = new ResourceProduction(data.Capacity);
        // New resources are laid out as a grid.
        Layout = new ResourceLayout(ResourceLayoutType.Gridded);
    }

    [JsonIgnore]
    public Feature Feature => Features.Programme;

    [JsonIgnore]
    public virtual string EventType => ProgrammeEventData.Type;

    [JsonIgnore]
    public string EventPath => ProgrammeEventData.Paths.New;

    [JsonIgnore]
    public string EventBaseKey => IEventExtensions.Join(EventType, ProgrammeEventData.Paths.Resource, EventPath);

    /// <summary>
    /// Two creates with the same UniqueId, objectId and project give the same key.
    /// </summary>
    public string BuildKey(string projectId, string objectId)
        => IEventExtensions.Join(new object[] { projectId, EventType, objectId, ProgrammeEventData.Paths.Resource, UniqueId, EventPath });
}
