/*
 * Plain data record for a cost centre charged to a task, with duration, rate and allocation
 * values; Programme.LinkProgrammeItems attaches it to the task whose id equals taskId.
 */
namespace ProgrammeDatabase
{
    public class CostCentre : IBudget
    {
        public int id;
        public int costCentreId;
        public string costCentreName;
        public int taskId;
        public string taskName;
        public float durationHours;
        public string durationUnit;
        public float rate;
        public string rateUnit;
        public int allocType;
        /// <summary>
        /// Holds one of the CalculationType constants declared below.
        /// </summary>
        public int calculationType;
        public double allocValue;

        /// <summary>
        /// Values of calculationType.
        /// </summary>
        public static class CalculationType
        {
            public const int Lump = 0;
            public const int FixedRate = 1;
        }
    }
}
