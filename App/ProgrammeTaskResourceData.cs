/*
 * Base for events about one resource assigned to one task, identifying the assignment by its own
 * GUID or one derived from the two IDs.
 */
using System;
using Newtonsoft.Json;

public abstract class ProgrammeTaskResourceData : ProgrammeEventData, IEventData
{
    public int TaskId;
    public int ResourceId;
    public string AssignmentGuid;

    [JsonIgnore]
    public abstract string EventBaseKey { get; }

    public string GUID
    {
        get
        {
            if (!String.IsNullOrEmpty(AssignmentGuid))
                return AssignmentGuid;
            // Used when AssignmentGuid is null or empty, e.g. task 12 with resource 7 gives
            // "12-7".
            return GetGUID(TaskId, ResourceId);
        }
    }

    public static string GetGUID(int taskUniqueId, int resourceUniqueId)
        => $"{taskUniqueId}-{resourceUniqueId}";
}
