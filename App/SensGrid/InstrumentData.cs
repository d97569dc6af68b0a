using Newtonsoft.Json.Linq;

namespace SensGrid
{
    /// <summary>
    /// Readings of one instrument: each row is kept raw, as its columns differ by instrument.
    /// </summary>
    public class InstrumentData
    {
        public InstrumentColumn[] Columns { get; set; }
        public JObject[] Data { get; set; }
    }
}
