namespace SensGrid
{
    /// <summary>
    /// One level of a project's alarm set; a lower AlarmLevelIndex is the more urgent level.
    /// </summary>
    public class AlarmType
    {
        public long AlarmLevelSetId { get; set; }
        public long AlarmLevelIndex { get; set; }
        public string AlarmLevelName { get; set; }
        public string AlarmColor { get; set; }
        public string PrjAlarmCode { get; set; }
        public string ActionCode { get; set; }
    }
}
