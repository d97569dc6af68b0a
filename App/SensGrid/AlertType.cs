namespace SensGrid
{
    /// <summary>
    /// A project's alert type: its name, code and display colour ("#hex" or "rgba(...)").
    /// </summary>
    public class AlertType
    {
        public long PrjAlertTypeId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string AlertColor { get; set; }
    }
}
