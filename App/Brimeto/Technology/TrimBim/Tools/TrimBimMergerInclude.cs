using System;

namespace Brimeto.Technology.TrimBim.Tools
{
    /// <summary>
    /// Bitwise flags used to specify which parts of an IFC model should be included by <see cref="TrimBimMerger"/>.
    /// </summary>
    [Flags]
    public enum TrimBimMergerInclude
    {
        /// <summary>
        /// Zero selects no parts. HasFlag(Nothing) is true for every value, so test for it with
        /// equality.
        /// </summary>
        Nothing = 0,           // None.
        Properties = 1 << 1,        // IFC properties, such as the volume of the wall, and name of the section.
        MapConversions = 1 << 2,    // Mapping between external coordinates systems and the one used by the TrimBim model.
        MetadataEntries = 1 << 3,   // Custom IFC Metadata entries.
        HierarchyNodes = 1 << 4,    // Hierarchy Nodes used to describe the hierarchy for the model, particularly within the context of the IFC Project Browser

        /// <summary>
        /// A new flag must be added here as well; currently 2 | 4 | 8 | 16 = 30, and bit 0 is not
        /// used.
        /// </summary>
        All =   Properties
              | MapConversions
              | MetadataEntries
              | HierarchyNodes
    }
}
