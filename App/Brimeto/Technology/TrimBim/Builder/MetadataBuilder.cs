using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Adds metadata entries (key, value), in order; a key may appear more than once.
    /// </summary>
    public class MetadataBuilder
    {
        public List<KeyValuePair<string, string>> Entries { get; } = new List<KeyValuePair<string, string>>();

        public void Add(string key, string value)
        {
            Entries.Add(new KeyValuePair<string, string>(key, value));
        }
    }
}
