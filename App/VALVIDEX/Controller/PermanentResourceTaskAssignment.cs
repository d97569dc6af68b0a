/*
 * Ties a permanent resource record to a task and resource; JSON keeps only the record.
 */
using TELSANIA.Resources;
using Newtonsoft.Json;

namespace VALVIDEX.Controller
{
    public class PermanentResourceTaskAssignment
    {
        public ProgrammeDatabase.PermanentResource PermanentResource { get; set; }

        [JsonIgnore] public ProgrammeTask Task { get; set; }
        [JsonIgnore] public ProgrammeResource Resource { get; set; }
    }
}
