// Stand-in for Tekla.Common.Geometry.Algorithms.KdTree3: a set of points that merges points lying
// within a tolerance of each other. Insert returns the index of the stored point that the given
// point was merged into, or of the newly stored point. (The stand-in uses a hash grid with cells
// of the tolerance's size.)
using System;
using System.Collections.Generic;

namespace Tekla.Common.Geometry.Algorithms
{
    public class KdTree3
    {
        private readonly double _tolerance;
        private readonly double _cellSize;
        private readonly List<Vector3> _points = new List<Vector3>();
        private readonly Dictionary<(long, long, long), List<int>> _cells = new Dictionary<(long, long, long), List<int>>();

        public KdTree3(double tolerance)
        {
            _tolerance = tolerance;
            _cellSize = tolerance > 0 ? tolerance : 1e-9;
        }

        /// <summary>The stored points, in the order they were first inserted.</summary>
        public Vector3[] Vertices => _points.ToArray();

        public int Insert(Vector3 point)
        {
            var cx = Cell(point.X);
            var cy = Cell(point.Y);
            var cz = Cell(point.Z);
            var toleranceSquared = _tolerance * _tolerance;
            var found = -1;
            for (var dx = -1; dx <= 1; dx++)
            for (var dy = -1; dy <= 1; dy++)
            for (var dz = -1; dz <= 1; dz++)
            {
                if (!_cells.TryGetValue((cx + dx, cy + dy, cz + dz), out var indices))
                    continue;
                foreach (var index in indices)
                {
                    // The earliest stored point within the tolerance wins, so results do not
                    // depend on the cell visiting order.
                    if ((found < 0 || index < found) && (_points[index] - point).SquaredLength <= toleranceSquared)
                        found = index;
                }
            }

            if (found >= 0)
                return found;

            _points.Add(point);
            var key = (cx, cy, cz);
            if (!_cells.TryGetValue(key, out var cell))
            {
                cell = new List<int>();
                _cells.Add(key, cell);
            }

            cell.Add(_points.Count - 1);
            return _points.Count - 1;
        }

        private long Cell(double value) => (long)Math.Floor(value / _cellSize);
    }
}
