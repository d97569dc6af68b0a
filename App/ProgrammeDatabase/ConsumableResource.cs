/*
 * Plain data record for one consumable resource used on a task: duration, consumption rate,
 * quantity and costs, with the ids that link it to a task and a resource.
 */
namespace ProgrammeDatabase
{
    public class ConsumableResource : IBudget
    {
        public int id;
        public int resourceId;
        public string resourceName;
        public int taskId;
        public string taskName;
        public float durationHours;
        public string durationUnit;
        public float consumptionRate;
        public string consumptionRateUnit;
        public float quantity;
        public string measurement;
        public float costPerUse;
        public float costPerUnit;
        public double allocValue;
    }
}
