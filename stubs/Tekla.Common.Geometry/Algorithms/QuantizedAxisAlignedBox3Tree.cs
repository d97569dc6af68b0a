// Stand-in for Tekla.Common.Geometry.Algorithms.QuantizedAxisAlignedBox3Tree: a bounding volume
// hierarchy over the input boxes, answering which items a box or a ray touches. (The stand-in
// keeps boxes in doubles rather than quantizing them.)
using System;
using System.Collections.Generic;

namespace Tekla.Common.Geometry.Algorithms
{
    public class QuantizedAxisAlignedBox3Tree
    {
        private const int LeafSize = 4;

        private readonly InputBox[] _items;
        private readonly List<Node> _nodes = new List<Node>();

        private struct Node
        {
            public Aabb Box;
            public int Left;   // child node index, -1 for a leaf
            public int Right;
            public int First;  // leaf: range in _items
            public int Count;
        }

        public QuantizedAxisAlignedBox3Tree(IEnumerable<InputBox> boxes)
        {
            _items = new List<InputBox>(boxes).ToArray();
            if (_items.Length > 0)
                Build(0, _items.Length);
        }

        /// <summary>The ids of all items whose box touches the query box.</summary>
        public List<int> BoxQuery(AxisAlignedBox3 box)
        {
            var result = new List<int>();
            if (_nodes.Count == 0)
                return result;
            var stack = new Stack<int>();
            stack.Push(0);
            while (stack.Count > 0)
            {
                var node = _nodes[stack.Pop()];
                if (!node.Box.Intersects(box))
                    continue;
                if (node.Left < 0)
                {
                    for (var i = node.First; i < node.First + node.Count; i++)
                    {
                        if (_items[i].Aabb.Intersects(box))
                            result.Add(_items[i].Data);
                    }
                }
                else
                {
                    stack.Push(node.Left);
                    stack.Push(node.Right);
                }
            }

            return result;
        }

        /// <summary>The ids of all items whose box the ray meets, nearest entry first.</summary>
        public List<int> RayQuery(Ray3 ray)
        {
            var hits = new List<KeyValuePair<double, int>>();
            if (_nodes.Count > 0)
            {
                var stack = new Stack<int>();
                stack.Push(0);
                while (stack.Count > 0)
                {
                    var node = _nodes[stack.Pop()];
                    if (!node.Box.IntersectsRay(ray, out _))
                        continue;
                    if (node.Left < 0)
                    {
                        for (var i = node.First; i < node.First + node.Count; i++)
                        {
                            if (_items[i].Aabb.IntersectsRay(ray, out var entry))
                                hits.Add(new KeyValuePair<double, int>(entry, _items[i].Data));
                        }
                    }
                    else
                    {
                        stack.Push(node.Left);
                        stack.Push(node.Right);
                    }
                }
            }

            hits.Sort((a, b) => a.Key.CompareTo(b.Key));
            var result = new List<int>(hits.Count);
            foreach (var hit in hits)
                result.Add(hit.Value);
            return result;
        }

        // Splits the items [first, first + count) at the median centre along the longest axis of
        // their centres, until a node holds at most LeafSize items.
        private int Build(int first, int count)
        {
            var box = _items[first].Aabb;
            var cmin = _items[first].Aabb.Center;
            var cmax = cmin;
            for (var i = first + 1; i < first + count; i++)
            {
                box = box.CreateMergedWith(_items[i].Aabb);
                var c = _items[i].Aabb.Center;
                cmin = Vector3.Min(cmin, c);
                cmax = Vector3.Max(cmax, c);
            }

            var index = _nodes.Count;
            _nodes.Add(new Node { Box = box, Left = -1, Right = -1, First = first, Count = count });
            if (count <= LeafSize)
                return index;

            var spread = cmax - cmin;
            Func<InputBox, double> key = spread.X >= spread.Y && spread.X >= spread.Z
                ? (b => b.Aabb.Center.X)
                : spread.Y >= spread.Z ? (b => b.Aabb.Center.Y) : (Func<InputBox, double>)(b => b.Aabb.Center.Z);
            Array.Sort(_items, first, count, Comparer<InputBox>.Create((a, b) => key(a).CompareTo(key(b))));

            var half = count / 2;
            var left = Build(first, half);
            var right = Build(first + half, count - half);
            _nodes[index] = new Node { Box = box, Left = left, Right = right, First = first, Count = count };
            return index;
        }
    }
}
