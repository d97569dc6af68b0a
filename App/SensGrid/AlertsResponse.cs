namespace SensGrid
{
    /// <summary>
    /// The alerts raised so far in a project.
    /// </summary>
    public class AlertsResponse
    {
        public AlertDatum[] Data { get; set; }
    }
}
