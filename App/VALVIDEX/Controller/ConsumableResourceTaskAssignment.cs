/*
 * Ties a consumable resource record to a task and resource; only the record itself goes to JSON.
 */
using TELSANIA.Resources;

namespace VALVIDEX.Controller
{
    public class ConsumableResourceTaskAssignment
    {
        public ProgrammeDatabase.ConsumableResource ConsumableResource { get; set; }

        [Newtonsoft.Json.JsonIgnore] public ProgrammeTask Task { get; set; }
        [Newtonsoft.Json.JsonIgnore] public ProgrammeResource Resource { get; set; }
    }
}
