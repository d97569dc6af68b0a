using System.Collections.Generic;
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The lines and arcs of one graphics (linework) geometry definition.
    /// </summary>
    public class GraphicsContainer
    {
        public GraphicsContainer(IList<Segment3> segments, IList<Arc3> arcs)
        {
            Segments = segments;
            Arcs = arcs;
        }

        public IList<Segment3> Segments { get; }

        public IList<Arc3> Arcs { get; }
    }
}
