using System.Collections.Generic;
using Tekla.Common.Geometry.Shapes;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The swept disk solids (e.g. the bars of a rebar set) of one geometry definition.
    /// </summary>
    public class SweptDiskSolidContainer
    {
        public SweptDiskSolidContainer(IList<SweptDiskSolid> sweptDiskSolids)
        {
            SweptDiskSolids = sweptDiskSolids;
        }

        public IList<SweptDiskSolid> SweptDiskSolids { get; }
    }
}
