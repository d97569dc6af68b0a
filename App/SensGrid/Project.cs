namespace SensGrid
{
    /// <summary>
    /// A monitoring project as the service lists it; tenant and project ids fill the request
    /// templates.
    /// </summary>
    public class Project
    {
        public long TenantId { get; set; }
        public string TenantName { get; set; }
        public long PrjId { get; set; }
        public string Name { get; set; }
        public string Country { get; set; }
        public string Region { get; set; }
        public string Timezone { get; set; }
        public string TimeZoneName { get; set; }
    }
}
