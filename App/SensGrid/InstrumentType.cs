namespace SensGrid
{
    /// <summary>
    /// A project's instrument type, with the icon and model an instrument of it falls back to.
    /// </summary>
    public class InstrumentType
    {
        public long PrjInsTypeId { get; set; }
        public long? InstruTypeIconId { get; set; }
        public long? InstruTypeModelId { get; set; }
        /// <summary>
        /// The name the project shows for the type.
        /// </summary>
        public string TypeNameAlias { get; set; }
    }
}
