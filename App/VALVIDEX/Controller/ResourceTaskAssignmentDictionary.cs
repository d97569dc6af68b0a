/*
 * Indexes assignments by GUID and is built lazily from every resource's TaskAssignments. SetDirty
 * clears the index, and the next TryGetValue rebuilds it through Refresh. Add is refused while the
 * index is dirty, so an assignment added then is picked up only if its resource lists it at the
 * rebuild. For duplicate GUIDs the first assignment seen is kept.
 */
using System.Collections.Generic;
using TELSANIA.Resources;

namespace VALVIDEX.Controller
{
    /// <summary>
    /// Required because ResourceTaskAssignment do not have unique ids, and <see cref="ResourceTaskAssignment.GUID"/> 
    /// is dependent on duplicates existing.
    /// </summary>
    public class ResourceTaskAssignmentDictionary
    {
        private readonly Dictionary<string, ResourceTaskAssignment> Dictionary = new();
        public readonly List<ProgrammeResource> Resources;

        private bool _isUpToDate = false;

        public Dictionary<string, ResourceTaskAssignment>.ValueCollection Values => Dictionary.Values;

        public ResourceTaskAssignmentDictionary(List<ProgrammeResource> resources)
        {
            Resources = resources;
        }

        public bool TryGetValue(string guid, out ResourceTaskAssignment assignment)
        {
            Refresh();
            return Dictionary.TryGetValue(guid, out assignment);
        }

        public bool Add(ResourceTaskAssignment assignment, bool errorIfExisting = false)
        {
            // Refused while dirty, because the dictionary is empty until the next Refresh fills it
            // from the resources.
            if (!_isUpToDate || assignment == null || string.IsNullOrEmpty(assignment.GUID))
                return false;

            if (Dictionary.TryGetValue(assignment.GUID, out var foundAssignment))
            {
                // An equal duplicate is rejected silently. A message is logged only when
                // errorIfExisting is set or the two differ, for example the same task and resource
                // with different amounts.
                if(errorIfExisting || !assignment.Equals(foundAssignment))
                    Log.Message($"Multiple ResourceTaskAssignments have the same GUID: {assignment.GUID}"
                        + $"\n- '{foundAssignment.Resource.Name}' x {foundAssignment.Amount}"
                        + $" in '{foundAssignment.Task.Name}'"
                        + $"\n- '{assignment.Resource.Name}' x {assignment.Amount}"
                        + $" in '{assignment.Task.Name}'"
                        );
                return false;
            }

            Dictionary.Add(assignment.GUID, assignment);
            return true;
        }

        public bool Remove(ResourceTaskAssignment assignment)
            => assignment != null && !string.IsNullOrEmpty(assignment.GUID) && Dictionary.Remove(assignment.GUID);

        public void SetDirty()
        {
            _isUpToDate = false;
            Dictionary.Clear();
        }

        public void Refresh()
        {
            if (_isUpToDate)
                return;
            // The flag is set before the loop so that the Add calls inside it are accepted.
            _isUpToDate = true;
            
            foreach (var resource in Resources)
                if (resource.HasTaskAssignments)
                    foreach (var assignment in resource.TaskAssignments)
                        Add(assignment);
        }
    }
}
