namespace SensGrid
{
    /// <summary>
    /// An icon or model file of an instrument type, fetched from IconUrl.
    /// </summary>
    public class InstrumentTypeIcon
    {
        public long InstruTypeIconId { get; set; }
        public string IconName { get; set; }
        public string IconUrl { get; set; }
    }
}
