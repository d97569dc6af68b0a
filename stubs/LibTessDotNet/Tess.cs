// Stand-in for LibTessDotNet.Tess (the fork with TessellateExt): triangulates planar contours.
// The contours are projected onto their common plane; contours nested inside an odd number of
// others are holes of the contour around them (the even-odd rule). Each filled region is joined
// with its holes by bridge edges into one polygon, which is then cut into triangles by ear
// clipping. Contours are expected not to cross one another, so no vertices are created and the
// combine callback is never needed. Triangles turn counter-clockwise about the contours' normal.
using System;
using System.Collections.Generic;

namespace LibTessDotNet
{
    public class Tess
    {
        private readonly List<ContourVertex[]> _contours = new List<ContourVertex[]>();

        // Working state of one tessellation: 2D points and a doubly linked polygon over them.
        private readonly List<double> _x = new List<double>();
        private readonly List<double> _y = new List<double>();
        private readonly List<int> _source = new List<int>();   // node -> index into _inputs
        private readonly List<int> _next = new List<int>();
        private readonly List<int> _prev = new List<int>();
        private readonly List<ContourVertex> _inputs = new List<ContourVertex>();
        private readonly List<int> _triangles = new List<int>(); // indices into _inputs
        private double _epsilon;

        public ContourVertex[] Vertices { get; private set; } = new ContourVertex[0];

        public int VertexCount => Vertices.Length;

        public int[] Elements { get; private set; } = new int[0];

        public int ElementCount { get; private set; }

        public void AddContour(ContourVertex[] vertices)
        {
            _contours.Add((ContourVertex[])vertices.Clone());
        }

        public void TessellateExt(WindingRule windingRule, ElementType elementType, int polySize, CombineCallback combineCallback, object userContext)
        {
            if (polySize != 3)
                throw new ArgumentException("The stand-in only makes triangles (polySize 3).", nameof(polySize));

            Reset();
            var normal = ComputeNormal();
            var normalLength = Math.Sqrt(normal[0] * normal[0] + normal[1] * normal[1] + normal[2] * normal[2]);
            if (normalLength > 0)
            {
                var n = new[] { normal[0] / normalLength, normal[1] / normalLength, normal[2] / normalLength };
                var u = AnyPerpendicular(n);
                var v = Cross(n, u);
                var rings = Project(u, v);
                Triangulate(rings);
            }

            Output();
        }

        private void Reset()
        {
            _x.Clear();
            _y.Clear();
            _source.Clear();
            _next.Clear();
            _prev.Clear();
            _inputs.Clear();
            _triangles.Clear();
        }

        // Newell's normal over all contours; for a face with holes the outer contour dominates.
        private double[] ComputeNormal()
        {
            var n = new double[3];
            foreach (var contour in _contours)
            {
                for (var i = 0; i < contour.Length; i++)
                {
                    var a = contour[i].Position;
                    var b = contour[(i + 1) % contour.Length].Position;
                    n[0] += ((double)a.Y - b.Y) * ((double)a.Z + b.Z);
                    n[1] += ((double)a.Z - b.Z) * ((double)a.X + b.X);
                    n[2] += ((double)a.X - b.X) * ((double)a.Y + b.Y);
                }
            }

            return n;
        }

        // Projects every contour to 2D (u, v); drops repeated points. Returns each contour as a
        // list of its point indices.
        private List<List<int>> Project(double[] u, double[] v)
        {
            var rings = new List<List<int>>();
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var contour in _contours)
            {
                var ring = new List<int>();
                foreach (var vertex in contour)
                {
                    var p = vertex.Position;
                    var x = p.X * u[0] + p.Y * u[1] + p.Z * u[2];
                    var y = p.X * v[0] + p.Y * v[1] + p.Z * v[2];
                    if (ring.Count > 0 && _x[ring[ring.Count - 1]] == x && _y[ring[ring.Count - 1]] == y)
                        continue;
                    _inputs.Add(vertex);
                    ring.Add(NewNode(x, y, _inputs.Count - 1));
                    minX = Math.Min(minX, x);
                    minY = Math.Min(minY, y);
                    maxX = Math.Max(maxX, x);
                    maxY = Math.Max(maxY, y);
                }

                while (ring.Count > 1 && _x[ring[0]] == _x[ring[ring.Count - 1]] && _y[ring[0]] == _y[ring[ring.Count - 1]])
                    ring.RemoveAt(ring.Count - 1);
                if (ring.Count >= 3)
                    rings.Add(ring);
            }

            var size = Math.Max(maxX - minX, maxY - minY);
            _epsilon = 1e-12 * size * size;
            return rings;
        }

        private int NewNode(double x, double y, int source)
        {
            _x.Add(x);
            _y.Add(y);
            _source.Add(source);
            _next.Add(-1);
            _prev.Add(-1);
            return _x.Count - 1;
        }

        private void Triangulate(List<List<int>> rings)
        {
            var areas = new double[rings.Count];
            for (var i = 0; i < rings.Count; i++)
                areas[i] = SignedArea(rings[i]);

            // Depth = number of contours around this one; the parent is the innermost of them.
            var depth = new int[rings.Count];
            var parent = new int[rings.Count];
            for (var i = 0; i < rings.Count; i++)
            {
                parent[i] = -1;
                for (var j = 0; j < rings.Count; j++)
                {
                    if (i == j || Math.Abs(areas[j]) <= Math.Abs(areas[i]) || !IsInside(rings[i], rings[j]))
                        continue;
                    depth[i]++;
                    if (parent[i] < 0 || Math.Abs(areas[j]) < Math.Abs(areas[parent[i]]))
                        parent[i] = j;
                }
            }

            for (var i = 0; i < rings.Count; i++)
            {
                // Even-odd: the region just inside a contour is filled when the contour has an even
                // depth; its direct children are then its holes.
                if (depth[i] % 2 != 0 || Math.Abs(areas[i]) <= _epsilon)
                    continue;
                var outer = Link(rings[i], areas[i] > 0);
                var holes = new List<int>();
                for (var j = 0; j < rings.Count; j++)
                {
                    if (parent[j] == i && Math.Abs(areas[j]) > _epsilon)
                        holes.Add(Link(rings[j], areas[j] < 0));
                }

                // Rightmost holes first, so each bridge runs to the right without crossing the
                // holes still to come.
                holes.Sort((a, b) => _x[Rightmost(b)].CompareTo(_x[Rightmost(a)]));
                foreach (var hole in holes)
                    outer = Bridge(Rightmost(hole), outer);
                ClipEars(outer);
            }
        }

        private double SignedArea(List<int> ring)
        {
            double area = 0;
            for (var i = 0; i < ring.Count; i++)
            {
                var a = ring[i];
                var b = ring[(i + 1) % ring.Count];
                area += _x[a] * _y[b] - _x[b] * _y[a];
            }

            return area / 2;
        }

        // Whether contour `inner` lies inside contour `outer`: decided by the first of its points
        // that is not on the outer boundary.
        private bool IsInside(List<int> inner, List<int> outer)
        {
            foreach (var node in inner)
            {
                var x = _x[node];
                var y = _y[node];
                var inside = false;
                var onBoundary = false;
                for (int i = 0, j = outer.Count - 1; i < outer.Count; j = i++)
                {
                    double xi = _x[outer[i]], yi = _y[outer[i]], xj = _x[outer[j]], yj = _y[outer[j]];
                    var cross = (xj - xi) * (y - yi) - (yj - yi) * (x - xi);
                    if (Math.Abs(cross) <= _epsilon && x >= Math.Min(xi, xj) && x <= Math.Max(xi, xj) && y >= Math.Min(yi, yj) && y <= Math.Max(yi, yj))
                    {
                        onBoundary = true;
                        break;
                    }

                    if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                        inside = !inside;
                }

                if (!onBoundary)
                    return inside;
            }

            return false;
        }

        // Links the contour's nodes into a cycle, reversed when `keep` is false; returns a node.
        private int Link(List<int> ring, bool keep)
        {
            var count = ring.Count;
            for (var i = 0; i < count; i++)
            {
                var node = ring[i];
                var after = ring[(i + 1) % count];
                var before = ring[(i + count - 1) % count];
                _next[node] = keep ? after : before;
                _prev[node] = keep ? before : after;
            }

            return ring[0];
        }

        private int Rightmost(int start)
        {
            var best = start;
            var node = _next[start];
            while (node != start)
            {
                if (_x[node] > _x[best] || (_x[node] == _x[best] && _y[node] < _y[best]))
                    best = node;
                node = _next[node];
            }

            return best;
        }

        private double Orient(int a, int b, int c) =>
            (_x[b] - _x[a]) * (_y[c] - _y[a]) - (_y[b] - _y[a]) * (_x[c] - _x[a]);

        private bool SamePosition(int a, int b) => _x[a] == _x[b] && _y[a] == _y[b];

        // Joins the (clockwise) hole through its rightmost node m to a visible node of the
        // (counter-clockwise) outer polygon, by a pair of opposite bridge edges.
        private int Bridge(int m, int outer)
        {
            double mx = _x[m], my = _y[m];

            // The nearest crossing of a ray from m towards +x with an outer edge that runs upwards
            // (edges with the inside on their left).
            var best = double.MaxValue;
            var edge = -1;
            var node = outer;
            do
            {
                var next = _next[node];
                double ay = _y[node], by = _y[next];
                if (ay <= my && my <= by && ay < by)
                {
                    var x = _x[node] + (my - ay) * (_x[next] - _x[node]) / (by - ay);
                    if (x >= mx && x < best)
                    {
                        best = x;
                        edge = node;
                    }
                }

                node = next;
            }
            while (node != outer);

            if (edge < 0)
                return outer; // the hole is not inside this polygon

            var edgeEnd = _next[edge];
            int p;
            if (best == _x[edge] && my == _y[edge])
                p = edge;
            else if (best == _x[edgeEnd] && my == _y[edgeEnd])
                p = edgeEnd;
            else
            {
                p = _x[edge] > _x[edgeEnd] ? edge : edgeEnd;

                // A reflex node inside the triangle (m, crossing, p) would hide p; the one at the
                // smallest angle from the ray is visible instead.
                double px = _x[p], py = _y[p];
                var bestTan = double.MaxValue;
                var bestDistance = double.MaxValue;
                node = outer;
                do
                {
                    if (node != p && _x[node] >= mx && Orient(_prev[node], node, _next[node]) <= 0 &&
                        InTriangle(mx, my, best, my, px, py, _x[node], _y[node]))
                    {
                        var dx = _x[node] - mx;
                        var tan = dx > 0 ? Math.Abs(_y[node] - my) / dx : double.MaxValue;
                        var distance = dx * dx + (_y[node] - my) * (_y[node] - my);
                        if (tan < bestTan || (tan == bestTan && distance < bestDistance))
                        {
                            bestTan = tan;
                            bestDistance = distance;
                            p = node;
                        }
                    }

                    node = _next[node];
                }
                while (node != outer);
            }

            // Where bridges already left copies of p, use the copy whose corner opens towards m.
            node = outer;
            do
            {
                if (node != p && SamePosition(node, p) && OpensTowards(node, m) && !OpensTowards(p, m))
                    p = node;
                node = _next[node];
            }
            while (node != outer);

            var m2 = NewNode(mx, my, _source[m]);
            var p2 = NewNode(_x[p], _y[p], _source[p]);
            var mPrev = _prev[m];
            var pNext = _next[p];

            _next[p] = m;
            _prev[m] = p;
            _next[mPrev] = m2;
            _prev[m2] = mPrev;
            _next[m2] = p2;
            _prev[p2] = m2;
            _next[p2] = pNext;
            _prev[pNext] = p2;
            return outer;
        }

        // Whether the point of node b lies inside the corner of the polygon at node a.
        private bool OpensTowards(int a, int b)
        {
            var leftOfIncoming = Orient(_prev[a], a, b) >= 0;
            var leftOfOutgoing = Orient(a, _next[a], b) >= 0;
            return Orient(_prev[a], a, _next[a]) >= 0 ? leftOfIncoming && leftOfOutgoing : leftOfIncoming || leftOfOutgoing;
        }

        private static bool InTriangle(double ax, double ay, double bx, double by, double cx, double cy, double px, double py)
        {
            var d1 = (bx - ax) * (py - ay) - (by - ay) * (px - ax);
            var d2 = (cx - bx) * (py - by) - (cy - by) * (px - bx);
            var d3 = (ax - cx) * (py - cy) - (ay - cy) * (px - cx);
            var hasNegative = d1 < 0 || d2 < 0 || d3 < 0;
            var hasPositive = d1 > 0 || d2 > 0 || d3 > 0;
            return !(hasNegative && hasPositive);
        }

        private void ClipEars(int start)
        {
            var count = 1;
            for (var node = _next[start]; node != start; node = _next[node])
                count++;

            var ear = start;
            var stop = ear;
            while (count > 3)
            {
                var prev = _prev[ear];
                var next = _next[ear];
                if (IsEar(ear))
                {
                    Emit(prev, ear, next);
                    Remove(ear);
                    count--;
                    ear = next;
                    stop = ear;
                    continue;
                }

                ear = next;
                if (ear != stop)
                    continue;

                // A full round found no ear: drop a node that makes no turn (it adds no area),
                // else cut the first convex corner anyway, else give up on what is left.
                var dropped = false;
                var node = ear;
                do
                {
                    if (Math.Abs(Orient(_prev[node], node, _next[node])) <= _epsilon)
                    {
                        ear = _next[node];
                        Remove(node);
                        count--;
                        dropped = true;
                        break;
                    }

                    node = _next[node];
                }
                while (node != ear);

                if (!dropped)
                {
                    node = ear;
                    do
                    {
                        if (Orient(_prev[node], node, _next[node]) > _epsilon)
                        {
                            Emit(_prev[node], node, _next[node]);
                            ear = _next[node];
                            Remove(node);
                            count--;
                            dropped = true;
                            break;
                        }

                        node = _next[node];
                    }
                    while (node != ear);
                }

                if (!dropped)
                    return;
                stop = ear;
            }

            if (count == 3 && Orient(_prev[ear], ear, _next[ear]) > _epsilon)
                Emit(_prev[ear], ear, _next[ear]);
        }

        // A convex corner whose triangle holds no other reflex or flat corner of the polygon
        // (corners at the triangle's own positions, such as bridge copies, do not count).
        private bool IsEar(int ear)
        {
            var a = _prev[ear];
            var c = _next[ear];
            if (Orient(a, ear, c) <= _epsilon)
                return false;

            for (var node = _next[c]; node != a; node = _next[node])
            {
                if (SamePosition(node, a) || SamePosition(node, ear) || SamePosition(node, c))
                    continue;
                if (Orient(_prev[node], node, _next[node]) <= _epsilon &&
                    InTriangle(_x[a], _y[a], _x[ear], _y[ear], _x[c], _y[c], _x[node], _y[node]))
                    return false;
            }

            return true;
        }

        private void Remove(int node)
        {
            _next[_prev[node]] = _next[node];
            _prev[_next[node]] = _prev[node];
        }

        private void Emit(int a, int b, int c)
        {
            _triangles.Add(_source[a]);
            _triangles.Add(_source[b]);
            _triangles.Add(_source[c]);
        }

        // Output: only the vertices the triangles use, in first-use order.
        private void Output()
        {
            var map = new Dictionary<int, int>();
            var vertices = new List<ContourVertex>();
            var elements = new int[_triangles.Count];
            for (var i = 0; i < _triangles.Count; i++)
            {
                if (!map.TryGetValue(_triangles[i], out var index))
                {
                    index = vertices.Count;
                    map.Add(_triangles[i], index);
                    vertices.Add(_inputs[_triangles[i]]);
                }

                elements[i] = index;
            }

            Vertices = vertices.ToArray();
            Elements = elements;
            ElementCount = _triangles.Count / 3;
        }

        private static double[] AnyPerpendicular(double[] n)
        {
            double ax = Math.Abs(n[0]), ay = Math.Abs(n[1]), az = Math.Abs(n[2]);
            var axis = ax <= ay && ax <= az ? new double[] { 1, 0, 0 } : ay <= az ? new double[] { 0, 1, 0 } : new double[] { 0, 0, 1 };
            var p = Cross(n, axis);
            var length = Math.Sqrt(p[0] * p[0] + p[1] * p[1] + p[2] * p[2]);
            return new[] { p[0] / length, p[1] / length, p[2] / length };
        }

        private static double[] Cross(double[] a, double[] b) =>
            new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
    }
}
