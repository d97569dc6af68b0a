/*
 * Event data replacing a task's resource assignments with a flat snapshot of each one's ID, GUID,
 * amount, growth type and work zone GUID. The constructor copies every ResourceTaskAssignment into
 * an Assignment, so later changes to the source objects do not alter the event. The key uses
 * TaskId with the "assign" path, and ReplayKeyframeEvents is carried as plain data.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;

public class ProgrammeTaskAssignResourcesData : ProgrammeTaskEventData
{
    public class Assignment
    {
        public int id;
        public string guid;
        public float amount;
        public ResourceGrowthType growthType;
        public string workZoneGUID;

        /// <summary>
        /// The private parameterless constructor leaves all fields at their defaults.
        /// </summary>
        private Assignment()
        { }

        public Assignment(int id, string guid, float amount, ResourceGrowthType growthType, string workZoneGUID)
        {
            this.id = id;
            this.guid = guid;
            this.amount = amount;
            this.growthType = growthType;
            this.workZoneGUID = workZoneGUID;
        }

        /// <summary>
        /// The stored id is the assigned resource's UniqueId, not an ID of the assignment itself.
        /// </summary>
        public Assignment(ResourceTaskAssignment copyFrom)
            : this(copyFrom.Resource.UniqueId, copyFrom.GUID, copyFrom.Amount, copyFrom.GrowthType, copyFrom.WorkZoneGUID)
        { }
    }

    public int TaskId;

    public List<Assignment> Assignments = new List<Assignment>();
    /// <summary>
    /// Defaults to false unless the caller asks otherwise.
    /// </summary>
    public bool ReplayKeyframeEvents;

    public ProgrammeTaskAssignResourcesData()
    { }

    public ProgrammeTaskAssignResourcesData(int taskId, IEnumerable<ResourceTaskAssignment> assignments, bool replayKeyframeEvents = false)
    {
        TaskId = taskId;
        ReplayKeyframeEvents = replayKeyframeEvents;

        foreach (var a in assignments)
        {
            Assignments.Add(new Assignment(a));
        }
    }

    public override string EventPath => Paths.Assign;

    protected override int TaskIdKey => TaskId;
}
