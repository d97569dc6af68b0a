/*
 * Plain data record for a permanent resource allocated to a task, with effort, work rate and rate
 * fields; Programme.LinkProgrammeItems adds it to the matching task and, when resourceId also
 * matches a resource, builds an assignment.
 */
namespace ProgrammeDatabase
{
    public class PermanentResource : IBudget
    {
        public int id;
        public int resourceId;
        public string resourceName;
        public string resourceGroup;
        public int taskId;
        public string taskName;
        public float durationHours;
        public string durationUnit;
        public float allocNum;
        public float effortSec;
        public string effortUnit;
        public float workRate;
        public string workRateWorkUnit;
        public string workRateTimeUnit;
        public float rate;
        public string rateUnit;
        public int calculatedParameter;
        public int allocType;
        /// <summary>
        /// Holds a RateType constant; Time is the only one defined.
        /// </summary>
        public int rateType;
        public double allocValue;

        /// <summary>
        /// Values of rateType.
        /// </summary>
        public static class RateType
        {
            public const int Time = 0;
        }
    }
}
