using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// A TrimBim model: geometry, entities, their properties, map conversions and metadata.
    /// </summary>
    public interface IModel
    {
        Geometry Geometry { get; }

        Entities Entities { get; }

        ModelProperties Properties { get; }

        IReadOnlyList<MapConversion> MapConversions { get; }

        IReadOnlyList<KeyValuePair<string, string>> MetadataEntries { get; }
    }
}
