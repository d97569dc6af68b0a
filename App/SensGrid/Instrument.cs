namespace SensGrid
{
    /// <summary>
    /// One installed instrument of a project. InstruEnrls holds raw enrolment records; a JObject
    /// among them may carry a northing, easting and level.
    /// </summary>
    public class Instrument
    {
        public long TenantId { get; set; }
        public long PrjId { get; set; }
        public long PrjInstruId { get; set; }
        public long PrjInsTypeId { get; set; }
        public long? InstruIconId { get; set; }
        public long? InstruModelId { get; set; }
        public string DisplayName { get; set; }
        public string InstruDisplayName { get; set; }
        public string InstruName { get; set; }
        public string SetupBy { get; set; }
        public string Model { get; set; }
        public string PlantNumber { get; set; }
        public string PlantType { get; set; }
        public string SiteName { get; set; }
        public string Notes { get; set; }
        public object[] InstruEnrls { get; set; }
    }
}
