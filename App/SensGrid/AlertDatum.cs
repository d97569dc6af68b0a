using System;

namespace SensGrid
{
    /// <summary>
    /// One alert raised on an instrument, from the project's alert list or the live connection.
    /// </summary>
    public class AlertDatum
    {
        public long PrjInstruId { get; set; }
        public long PrjAlertTypeId { get; set; }
        public DateTimeOffset TriggeredOn { get; set; }
        public string TriggeredBy { get; set; }
        public string Message { get; set; }
        public bool OnHold { get; set; }
        public bool InQt { get; set; }
        public bool Disqualified { get; set; }
        public Uri ImageUrl { get; set; }
        public Uri VideoUrl { get; set; }
    }
}
