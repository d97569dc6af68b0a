/*
 * A resource passes when any of its text fields passes; a task passes when the filter is off or
 * any assigned resource passes.
 */
using UnityEngine;
using TELSANIA.Resources;


public static class WordFilterExtensions
{
    public static bool Allows(this WordFilter filter, ProgrammeResource resource)
    {
        return filter.Allows(resource.Name) ||
               filter.Allows(resource.DisplayName, false) ||
               filter.Allows(resource.Group, false) ||
               filter.Allows(resource.Discipline, false) ||
               filter.Allows(resource.Type, false);
    }

    public static bool Allows(this WordFilter filter, VALVIDEX.Controller.ProgrammeTask task)
    {
        if (!filter.IsActive) {
            return true;
        }

        foreach (var assignment in task.ResourceAssignments) {
            if (filter.Allows(assignment.Resource)) {
                return true;
            }
        }

        // With the filter active, a task without resource assignments is excluded.
        return false;
    }
}
