namespace SensGrid
{
    /// <summary>
    /// A data column of an instrument: its raw identifier in the readings and its display header.
    /// </summary>
    public class InstrumentColumn
    {
        public string ColumnIdentifier { get; set; }
        public string ColumnHeaderName { get; set; }
        public bool IsVisible { get; set; }
    }
}
