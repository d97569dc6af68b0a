/*
 * Turns a faceted boundary representation into an indexed triangle mesh, and estimates triangle
 * counts to size lists. Each face is an outer wire of vertex indices, with optional inner wires
 * acting as holes. Both mesh builders shift vertices so they are relative to the first vertex and
 * compute one normal per face. A face with fewer than four indices, or a quad whose 0-2 diagonal
 * gives two like-turning triangles, is split directly; the rest go to the LibTessDotNet
 * tessellator. Each (normal index, vertex index) pair then becomes a dense corner index that
 * triangles refer to. The smooth builder also averages the normals of corners that meet at one
 * position when they are within 40 degrees; the fast builder keeps flat per-face normals.
 */
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Algorithms;
using Tekla.Common.Geometry.Shapes;
using Tekla.Common.Geometry.Shapes.Zkit;
using Tekla.Common.Geometry.Topology;
using LibTessDotNet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimeto.Technology.TrimBim.Unity
{
    using TriangleMesh = Tekla.Common.Geometry.Shapes.Zkit.TriangleMesh;
    public static class ExtensionMethods
    {
        /// <summary>
        /// Collects one normal and one vertex index per triangle corner into two parallel lists,
        /// smooths those normals across coinciding positions, then deduplicates normals and
        /// (normal, vertex) pairs to build the corner and triangle tables. At least one vertex is
        /// required, because the first one becomes the origin. When uvs is not null it must be
        /// indexed like the vertices, since the tessellator's combine step reads it by vertex index
        /// and appends one UV per new vertex.
        /// </summary>
        public static TriangleMesh CreateTriangleMeshSmooth(this FacetedBRep facetedBRep, IList<Vector2> uvs)
        {
            // Capacities are the triangle estimate times three corners; they only presize the
            // lists and do not limit them.
            var vertexIndexList = new List<int>(facetedBRep.GetTriangleCountFast() * 3);
            var normalList = new List<UnitVector3>(facetedBRep.GetTriangleCountFast() * 3);
            // Vertices are stored relative to the first vertex and narrowed to float, so precision
            // loss depends on the object's extent rather than its distance from the world origin;
            // the origin itself reaches the mesh in double precision.
            var originRaw = facetedBRep.Vertices[0];
            var vertices = new List<TriangleMesh.Vertex>(facetedBRep.Vertices.Count);
            foreach (var vertexRaw in facetedBRep.Vertices)
            {
                var vertexLocal = vertexRaw - originRaw;
                vertices.Add(new TriangleMesh.Vertex((float)vertexLocal.X, (float)vertexLocal.Y, (float)vertexLocal.Z));
            }
            for (int outerWireCounter = 0; outerWireCounter < facetedBRep.OuterWires.Length; outerWireCounter++)
            {
                var outerWire = facetedBRep.OuterWires[outerWireCounter];
                var outerWireLength = outerWire.Length;
                // Sums, over every corner, the cross product of its two edges. For the
                // counter-clockwise triangle (0,0,0),(1,0,0),(0,1,0), the first corner gives
                // (-1,1,0) x (-1,0,0) = (0,0,1), so the sum points to the side from which the wire
                // runs counter-clockwise.
                var averageNormal = Vector3.Zero;
                for (int counter = 0; counter < outerWireLength; counter++)
                {
                    var v0 = facetedBRep.Vertices[outerWire[counter]];
                    var v1 = facetedBRep.Vertices[outerWire[(counter + 1) % outerWireLength]];
                    var v2 = facetedBRep.Vertices[outerWire[(counter + 2) % outerWireLength]];

                    var vector10 = v0 - v1;
                    var vector12 = v2 - v1;

                    averageNormal += vector12.Cross(vector10);
                }
                UnitVector3 normal;
                // Faces whose summed cross product cannot be normalized, such as zero-area ones,
                // produce no triangles at all.
                if (averageNormal.TryGetNormalized(out normal))
                {
                    bool hasInnerWire = facetedBRep.InnerWires.ContainsKey(outerWireCounter);
                    bool isConvexQuad = false;
                    // Tests whether triangles (0,1,2) and (0,2,3) turn the same way, i.e. whether
                    // the 0-2 diagonal splits the quad into two valid triangles. For the unit
                    // square (0,0),(1,0),(1,1),(0,1) both crosses are (0,0,1) and the dot product
                    // is 1, so it is split directly; a quad folded across that diagonal gives a
                    // negative dot product and goes to the tessellator.
                    if (!hasInnerWire && outerWire.Length == 4)
                    {
                        var pQ10 = facetedBRep.Vertices[outerWire[1]] - facetedBRep.Vertices[outerWire[0]];
                        var pQ20 = facetedBRep.Vertices[outerWire[2]] - facetedBRep.Vertices[outerWire[0]];
                        var pQ30 = facetedBRep.Vertices[outerWire[3]] - facetedBRep.Vertices[outerWire[0]];
                        var cross1 = pQ10.Cross(pQ20);
                        var cross2 = pQ20.Cross(pQ30);
                        if (cross1.Dot(cross2) > 0.0)
                        {
                            isConvexQuad = true;
                        }
                    }
                    //HACK: 2D triangulation does not handle 'only 3 points' requests => special case.

                    if (!hasInnerWire && outerWire.Length < 4)
                    {
                        // A face with fewer than four indices becomes one triangle from its first
                        // three, which assumes at least three indices; all three corners take the
                        // face normal.
                        var c0 = outerWire[0];
                        var c1 = outerWire[1];
                        var c2 = outerWire[2];
                        normalList.Add(normal);
                        normalList.Add(normal);
                        normalList.Add(normal);
                        vertexIndexList.Add(c0);
                        vertexIndexList.Add(c1);
                        vertexIndexList.Add(c2);
                    }
                    else if (isConvexQuad)
                    {
                        // Splits along the 0-2 diagonal and keeps the wire's order, so both
                        // triangles share the face's winding.
                        var c0 = outerWire[0];
                        var c1 = outerWire[1];
                        var c2 = outerWire[2];
                        normalList.Add(normal);
                        normalList.Add(normal);
                        normalList.Add(normal);
                        vertexIndexList.Add(c0);
                        vertexIndexList.Add(c1);
                        vertexIndexList.Add(c2);

                        c0 = outerWire[0];
                        c1 = outerWire[2];
                        c2 = outerWire[3];
                        normalList.Add(normal);
                        normalList.Add(normal);
                        normalList.Add(normal);
                        vertexIndexList.Add(c0);
                        vertexIndexList.Add(c1);
                        vertexIndexList.Add(c2);
                    }
                    else
                    {
                        // See http://library.msri.org/books/Book31/files/richter-gebert.pdf in case someone brings up the idea of 'faster' triangulation
                        Tess tess = new Tess();

                        // Outer contour
                        AddTessContour(tess, outerWire, vertices);

                        // Every inner wire stored under this face's index becomes another contour
                        // of the same tessellation.
                        if (hasInnerWire)
                        {
                            foreach (var innerWire in facetedBRep.InnerWires[outerWireCounter])
                            {
                                AddTessContour(tess, innerWire, vertices);
                            }
                        }
                        // The vertex and UV lists travel to the combine callback as the user
                        // context, so positions created by the tessellator become new mesh
                        // vertices with interpolated UVs.
                        var userContext = new Tuple<IList<TriangleMesh.Vertex>, IList<Vector2>>(vertices, uvs);
                        // Even-odd filling leaves regions enclosed by inner wires empty, and a
                        // polygon size of 3 makes every output element a triangle of three
                        // indices.
                        tess.TessellateExt(WindingRule.EvenOdd, ElementType.Polygons, 3, CombineCallback, userContext);

                        for (int i = 0; i < tess.ElementCount; i++)
                        {
                            // Elements index the tessellator's own vertex array; each vertex's
                            // Data carries back the mesh vertex index set in AddTessContour or
                            // returned by CombineCallback.
                            int c0 = tess.Elements[i * 3];
                            int c1 = tess.Elements[i * 3 + 1];
                            int c2 = tess.Elements[i * 3 + 2];
                            int i0 = tess.Vertices[c0].Data;
                            int i1 = tess.Vertices[c1].Data;
                            int i2 = tess.Vertices[c2].Data;

                            normalList.Add(normal);
                            normalList.Add(normal);
                            normalList.Add(normal);
                            vertexIndexList.Add(i0);
                            vertexIndexList.Add(i1);
                            vertexIndexList.Add(i2);
                        }

                    }
                }
            }
            // Must run before normals are deduplicated, since it rewrites entries of normalList in
            // place and the tree below then merges the now-equal averaged normals.
            ShareNormals(normalList, vertices, vertexIndexList);

            // Insert yields an index per normal kept by the tree, built with a 0.001 tolerance;
            // tree.Vertices then supplies the normal array those indices point into.
            var tree = new KdTree3(0.001);

            int[] normalIndices = new int[normalList.Count];
            for (int counter = 0; counter < normalList.Count; counter++)
            {
                var normalIndex = tree.Insert(normalList[counter]);
                normalIndices[counter] = normalIndex;
            }
            var unityNormals = new List<TriangleMesh.Normal>(tree.Vertices.Length);
            foreach (var normalVector in tree.Vertices)
            {
                unityNormals.Add(new TriangleMesh.Normal((float)normalVector.X, (float)normalVector.Y, (float)normalVector.Z));
            }

            // Maps each (normal index, vertex index) pair to a dense corner index in order of
            // first use, so two triangle corners at the same vertex with the same normal share one
            // corner entry.
            var points = new Dictionary<Tuple<int, int>, int>(new TupleComparer());
            int[] triangleCorners = new int[vertexIndexList.Count];
            for (int counter = 0; counter < vertexIndexList.Count; counter++)
            {
                int cornerIndex = GetCorner(normalIndices[counter], vertexIndexList[counter], points);
                triangleCorners[counter] = cornerIndex;
            }
            // GetCorner hands out 0, 1, 2, ... as new keys arrive, so each slot of this array is
            // filled exactly once.
            var cornerlist = new TriangleMesh.Corner[points.Count];
            foreach (var corner in points)
            {
                int index = corner.Value;
                cornerlist[index] = new TriangleMesh.Corner((ushort)corner.Key.Item1, (ushort)corner.Key.Item2);
            }
            // Corners were appended three per triangle, so corners k*3 to k*3+2 form triangle k.
            int triangleCount = vertexIndexList.Count / 3;
            var triangles = new List<TriangleMesh.Triangle>(triangleCount);
            for (int counter = 0; counter < triangleCount; counter++)
            {
                triangles.Add(new TriangleMesh.Triangle((ushort)triangleCorners[counter * 3], (ushort)triangleCorners[counter * 3 + 1], (ushort)triangleCorners[counter * 3 + 2]));
            }
            // Edge, surface, line and reference-line lists stay empty and cost is zero; only
            // normals, vertices, corners and triangles carry data.
            var edges = new List<TriangleMesh.EdgeLine>();
            var surfaces = new List<TriangleMesh.SurfaceLine>();
            var lines = new List<TriangleMesh.Line>();
            var referenceLines = new List<TriangleMesh.ReferenceLine>();
            var cost = 0.0;
            return new TriangleMesh(originRaw, unityNormals, vertices, edges, surfaces, lines, cornerlist, triangles, referenceLines, cost);
        }
        /// <summary>
        /// Groups triangle corners by the position of their vertex and smooths the normals within
        /// each group. Positions go through a kd tree with a 0.001 tolerance, not through the
        /// vertex index, so distinct vertex indices at the same spot can land in one group.
        /// </summary>
        static void ShareNormals(List<UnitVector3> normalList, List<TriangleMesh.Vertex> vertices, List<int> corners)
        {
            var tree = new Tekla.Common.Geometry.Algorithms.KdTree3(0.001);

            // The key is the tree index of a position; the value lists the corner positions in
            // normalList of every corner located there.
            var normalLookup = new Dictionary<int, List<int>>();
            int triangleCount = corners.Count / 3;
            for (int counter = 0; counter < triangleCount; counter++)
            {
                var vertex0 = vertices[corners[counter * 3]];
                var vertex1 = vertices[corners[counter * 3 + 1]];
                var vertex2 = vertices[corners[counter * 3 + 2]];

                var k0 = tree.Insert(new Tekla.Common.Geometry.Vector3(vertex0.X, vertex0.Y, vertex0.Z));
                var k1 = tree.Insert(new Tekla.Common.Geometry.Vector3(vertex1.X, vertex1.Y, vertex1.Z));
                var k2 = tree.Insert(new Tekla.Common.Geometry.Vector3(vertex2.X, vertex2.Y, vertex2.Z));


                AddNormalPoint(normalLookup, k0, counter * 3);
                AddNormalPoint(normalLookup, k1, counter * 3 + 1);
                AddNormalPoint(normalLookup, k2, counter * 3 + 2);
            }

            // Each corner belongs to exactly one position, so every normal is rewritten at most
            // once across these calls.
            foreach (var normalIndexList in normalLookup.Values)
            {

                ProcessNormalList(normalIndexList, normalList);

            }
        }
        /// <summary>
        /// Clusters the normals of corners meeting at one position greedily. Each normal joins the
        /// first group whose normalized running sum is less than 40 degrees away, or starts a new
        /// group, and afterwards every member gets its group's normalized sum. At a cube corner the
        /// three faces are 90 degrees apart, so three groups form and normals stay flat; two faces
        /// 30 degrees apart share a group and both get the bisecting direction. The list is never
        /// empty, because AddNormalPoint creates it with one entry.
        /// </summary>
        static void ProcessNormalList(List<int> indices, List<UnitVector3> normalList)
        {
            var count = indices.Count;

            var normalGroups = new List<NormalGroup>();
            var firstNormalIndex = indices[0];
            normalGroups.Add(new NormalGroup(firstNormalIndex, normalList[firstNormalIndex]));
            int normalGroupCount;
            for (int counter = 1; counter < count; counter++)
            {
                var normalIndex = indices[counter];
                var normal = normalList[normalIndex];

                var newGroup = true;
                normalGroupCount = normalGroups.Count;
                for (int j = 0; j < normalGroupCount; j++)
                {
                    var normalGroup = normalGroups[j];
                    var cos = normalGroup.AverageNormal.GetNormalized().Dot(normal);
                    // Turns the dot product into degrees: cos 0.8 gives about 36.9 degrees and
                    // joins, while cos 0.7 gives about 45.6 and does not.
                    if ((180 * Math.Acos(cos)) / Math.PI < 40)
                    {
                        // Adds the raw unit normal to the running sum that later comparisons
                        // normalize, so membership depends on the order of indices. A face that
                        // contributes several triangle corners at this position also weighs more
                        // in the average.
                        normalGroup.AverageNormal += new Vector3(normal.X, normal.Y, normal.Z);
                        normalGroup.NormalIndexList.Add(normalIndex);
                        newGroup = false;
                        break;
                    }
                }
                if (newGroup)
                {
                    normalGroups.Add(new NormalGroup(normalIndex, normalList[normalIndex]));
                }
            }
            normalGroupCount = normalGroups.Count;
            for (int groupCounter = 0; groupCounter < normalGroupCount; groupCounter++)
            {
                var normalGroup = normalGroups[groupCounter];
                // Every member gets the same vector, which lets the later normal deduplication
                // collapse them into one normal index.
                var averageNormal = normalGroup.AverageNormal.GetNormalized();

                for (int c = normalGroup.NormalIndexList.Count, k = 0; k < c; k++)
                {
                    var normalIndex = normalGroup.NormalIndexList[k];
                    normalList[normalIndex] = averageNormal;
                }
            }
        }
        /// <summary>
        /// Appends a corner position to the list kept for a location, creating the list on first
        /// use.
        /// </summary>
        private static void AddNormalPoint(Dictionary<int, List<int>> lookup, int location, int normalIndex)
        {
            List<int> normalIndexList;
            if (!lookup.TryGetValue(location, out normalIndexList))
            {
                normalIndexList = new List<int>();
                lookup.Add(location, normalIndexList);
            }
            normalIndexList.Add(normalIndex);
        }
        /// <summary>
        /// Mutable accumulator for one cluster: the unnormalized sum of its member normals and the
        /// normalList positions to overwrite with the final average.
        /// </summary>
        class NormalGroup
        {
            public Vector3 AverageNormal;
            public List<int> NormalIndexList;
            public NormalGroup(int firstIndex, UnitVector3 averageNormal)
            {
                NormalIndexList = new List<int>() { firstIndex };
                AverageNormal = new Vector3(averageNormal.X, averageNormal.Y, averageNormal.Z);
            }
        }

        /// <summary>
        /// Builds a flat-shaded mesh: each face gets one normal, inserted into the kd tree as soon
        /// as it is found, and each triangle corner becomes a corner index immediately through
        /// GetCorner. Corners of different faces share an entry only if both vertex index and
        /// normal index match, so faces with equal normals reuse corners. The vertex and UV
        /// preconditions of the smooth builder apply here too.
        /// </summary>
        public static TriangleMesh CreateTriangleMeshFast(this FacetedBRep facetedBRep, IList<Vector2> uvs)
        {
            var triangleList = new List<TriangleMesh.Triangle>();
            var points = new Dictionary<Tuple<int, int>, int>(new TupleComparer());
            var tree = new Tekla.Common.Geometry.Algorithms.KdTree3(0.001);
            Vector3 originRaw = facetedBRep.Vertices[0];
            var vertices = new List<TriangleMesh.Vertex>(facetedBRep.Vertices.Count);
            foreach (var vertexRaw in facetedBRep.Vertices)
            {
                Vector3 vertexLocal = vertexRaw - originRaw;
                vertices.Add(new TriangleMesh.Vertex((float)vertexLocal.X, (float)vertexLocal.Y, (float)vertexLocal.Z));
            }

            for (int outerWireCounter = 0; outerWireCounter < facetedBRep.OuterWires.Length; outerWireCounter++)
            {
                int[] outerWire = facetedBRep.OuterWires[outerWireCounter];
                var length = outerWire.Length;
                Vector3 averageNormal = Vector3.Zero;
                for (int counter = 0; counter < length; counter++)
                {
                    Vector3 v0 = facetedBRep.Vertices[outerWire[counter]];
                    Vector3 v1 = facetedBRep.Vertices[outerWire[(counter + 1) % length]];
                    Vector3 v2 = facetedBRep.Vertices[outerWire[(counter + 2) % length]];

                    var vector10 = v0 - v1;
                    var vector12 = v2 - v1;

                    averageNormal += vector12.Cross(vector10);
                }
                UnitVector3 normal;
                if (averageNormal.TryGetNormalized(out normal))
                {
                    // One normal index serves every triangle of this face, which is what makes the
                    // shading flat.
                    int normalIndex = tree.Insert(normal);

                    bool hasInnerWire = facetedBRep.InnerWires.ContainsKey(outerWireCounter);
                    bool isConvexQuad = false;
                    if (!hasInnerWire && outerWire.Length == 4)
                    {
                        var pQ10 = facetedBRep.Vertices[outerWire[1]] - facetedBRep.Vertices[outerWire[0]];
                        var pQ20 = facetedBRep.Vertices[outerWire[2]] - facetedBRep.Vertices[outerWire[0]];
                        var pQ30 = facetedBRep.Vertices[outerWire[3]] - facetedBRep.Vertices[outerWire[0]];
                        var cross1 = pQ10.Cross(pQ20);
                        var cross2 = pQ20.Cross(pQ30);
                        if (cross1.Dot(cross2) > 0.0)
                        {
                            isConvexQuad = true;
                        }
                    }
                    //HACK: 2D triangulation does not handle 'only 3 points' requests => special case.

                    if (!hasInnerWire && outerWire.Length < 4)
                    {
                        var c0 = outerWire[0];
                        var c1 = outerWire[1];
                        var c2 = outerWire[2];

                        int i0 = GetCorner(normalIndex, c0, points);
                        int i1 = GetCorner(normalIndex, c1, points);
                        int i2 = GetCorner(normalIndex, c2, points);

                        triangleList.Add(new TriangleMesh.Triangle((ushort)i0, (ushort)i1, (ushort)i2));
                    }
                    else if (isConvexQuad)
                    {
                        var c0 = outerWire[0];
                        var c1 = outerWire[1];
                        var c2 = outerWire[2];

                        int i0 = GetCorner(normalIndex, c0, points);
                        int i1 = GetCorner(normalIndex, c1, points);
                        int i2 = GetCorner(normalIndex, c2, points);


                        triangleList.Add(new TriangleMesh.Triangle((ushort)i0, (ushort)i1, (ushort)i2));

                        c0 = outerWire[0];
                        c1 = outerWire[2];
                        c2 = outerWire[3];
                        i0 = GetCorner(normalIndex, c0, points);
                        i1 = GetCorner(normalIndex, c1, points);
                        i2 = GetCorner(normalIndex, c2, points);
                        triangleList.Add(new TriangleMesh.Triangle((ushort)i0, (ushort)i1, (ushort)i2));
                    }
                    else
                    {
                        // See http://library.msri.org/books/Book31/files/richter-gebert.pdf in case someone brings up the idea of 'faster' triangulation
                        Tess tess = new Tess();

                        // Outer contour
                        AddTessContour(tess, outerWire, vertices);

                        if (hasInnerWire)
                        {
                            foreach (var innerWire in facetedBRep.InnerWires[outerWireCounter])
                            {
                                AddTessContour(tess, innerWire, vertices);
                            }
                        }
                        var userContext = new Tuple<IList<TriangleMesh.Vertex>, IList<Vector2>>(vertices, uvs);
                        tess.TessellateExt(WindingRule.EvenOdd, ElementType.Polygons, 3, CombineCallback, userContext);

                        for (int i = 0; i < tess.ElementCount; i++)
                        {
                            int c0 = tess.Elements[i * 3];
                            int c1 = tess.Elements[i * 3 + 1];
                            int c2 = tess.Elements[i * 3 + 2];
                            int i0 = tess.Vertices[c0].Data;
                            int i1 = tess.Vertices[c1].Data;
                            int i2 = tess.Vertices[c2].Data;

                            // Data gives the mesh vertex index, which is then paired with this
                            // face's normal index to find the corner index.
                            i0 = GetCorner(normalIndex, i0, points);
                            i1 = GetCorner(normalIndex, i1, points);
                            i2 = GetCorner(normalIndex, i2, points);

                            triangleList.Add(new TriangleMesh.Triangle((ushort)i0, (ushort)i1, (ushort)i2));
                        }
                    }
                }
            }

            // The corner and normal arrays are built only after the loop, once every pair and
            // normal is known.
            var cornerlist = new TriangleMesh.Corner[points.Count];

            foreach (var corner in points)
            {
                int index = corner.Value;
                cornerlist[index] = new TriangleMesh.Corner((ushort)corner.Key.Item1, (ushort)corner.Key.Item2);
            }
            var unityNormals = new List<TriangleMesh.Normal>(tree.Vertices.Length);
            foreach (var normalVector in tree.Vertices)
            {
                unityNormals.Add(new TriangleMesh.Normal((float)normalVector.X, (float)normalVector.Y, (float)normalVector.Z));
            }

            var edges = new List<TriangleMesh.EdgeLine>();
            var surfaces = new List<TriangleMesh.SurfaceLine>();
            var lines = new List<TriangleMesh.Line>();
            var referenceLines = new List<TriangleMesh.ReferenceLine>();
            var cost = 0.0;

            return new TriangleMesh(originRaw, unityNormals, vertices, edges, surfaces, lines, cornerlist, triangleList, referenceLines, cost);
        }
        /// <summary>
        /// Copies one wire into a tessellator contour using the local float positions, storing each
        /// mesh vertex index in Data so output triangles map back to mesh vertices. The wire's
        /// orientation is passed through unchanged.
        /// </summary>
        private static void AddTessContour(Tess tess, int[] face, List<TriangleMesh.Vertex> vertices)
        {
            var contour = new ContourVertex[face.Length];
            for (int i = 0; i < face.Length; i++)
            {
                var vertex = face[i];
                var pos = vertices[vertex];
                var position = new Vec3 { X = pos.X, Y = pos.Y, Z = pos.Z };
                var vert = new ContourVertex { Position = position, Data = vertex };
                contour[i] = vert;
            }
            tess.AddContour(contour);
        }

        /// <summary>
        /// Returns the corner index for a (normal, vertex) pair, allocating the dictionary's
        /// current count as the index when the pair is new. The first call gives 0, a different
        /// pair then gives 1, and repeating the first pair gives 0 again.
        /// </summary>
        private static int GetCorner(int normalIndex, int pointIndex0, Dictionary<Tuple<int, int>, int> cornerIndex)
        {
            var cornerKey = new Tuple<int, int>(normalIndex, pointIndex0);
            int index;
            if (!cornerIndex.TryGetValue(cornerKey, out index))
            {
                index = cornerIndex.Count;
                cornerIndex.Add(cornerKey, index);
            }
            return index;
        }

        /// <summary>
        /// Called by the tessellator when it needs a vertex at a new position, such as where
        /// contours cross. It appends the position as a new mesh vertex and returns that vertex's
        /// index, which the tessellator keeps as the vertex's Data. When UVs are given, the new UV
        /// is the weighted sum of the source vertices' UVs: two sources weighted 0.5 with UVs (0,0)
        /// and (1,0) give (0.5,0). Appending one UV per vertex keeps the lists aligned only if they
        /// were aligned before.
        /// </summary>
        private static int CombineCallback(Vec3 position, int[] data, float[] weights, object userContext)
        {
            var context = (Tuple<IList<TriangleMesh.Vertex>, IList<Vector2>>)userContext;
            var vertices = context.Item1;
            var uvs = context.Item2;
            vertices.Add(new TriangleMesh.Vertex(position.X, position.Y, position.Z));

            if (uvs != null)
            {
                var uv = Vector2.Zero;
                for (int i = 0; i < data.Length; i++)
                {
                    var index = data[i];
                    var weightedUV = uvs[index] * weights[i];
                    uv = uv + weightedUV;
                }
                uvs.Add(uv);
            }
            return vertices.Count - 1;
        }

        /// <summary>
        /// Predicts the triangle count: n-2 per outer wire of n indices, plus n+2 per inner wire,
        /// which matches a polygon with holes triangulated without extra vertices. A square with
        /// one triangular hole gives 4-2 + 3+2 = 7. Within this class it only presizes lists.
        /// </summary>
        public static int GetTriangleCountFast(this FacetedBRep facetedBRep)
        {
            var triangleCount = 0;
            for (int i = 0; i < facetedBRep.OuterWires.Length; i++)
            {
                var outerWire = facetedBRep.OuterWires[i];
                triangleCount += outerWire.Length - 2;
                if (facetedBRep.InnerWires.ContainsKey(i))
                {
                    var innerWire = facetedBRep.InnerWires[i];
                    foreach (var wire in innerWire)
                    {
                        triangleCount += wire.Length + 2;
                    }
                }
            }
            return triangleCount;
        }

        /// <summary>
        /// Estimates triangles for a swept disk from the angular step. With k = round(360 degrees /
        /// tesselation) - 1, the two ends add 2k, and each straight segment, polyline piece or arc
        /// step adds another 2k. At 30 degrees k is 11, so a wire of one line segment gives 22 + 22
        /// = 44. A wire without edges gives 0, and other edge types add nothing.
        /// </summary>
        public static int GetTriangleCountFast(this SweptDiskSolid sweptDiskSolid, Angle tesselation)
        {
            if (sweptDiskSolid.Wire.Edges.Count == 0)
            {
                return 0;
            }

            var triangleCount = (int)Math.Round(Angle.FullCircle / tesselation, MidpointRounding.AwayFromZero) - 1;
            //Start/End
            triangleCount *= 2;
            foreach (var edge in sweptDiskSolid.Wire.Edges)
            {
                if (edge is EdgeLineSegment3)
                {
                    triangleCount += ((int)Math.Round(Angle.FullCircle / tesselation, MidpointRounding.AwayFromZero) - 1) * 2;
                }
                else if (edge is EdgePolyLineSegment3)
                {
                    var polyLineSegment = edge as EdgePolyLineSegment3;
                    triangleCount += ((int)Math.Round(Angle.FullCircle / tesselation, MidpointRounding.AwayFromZero) - 1) * 2 * (polyLineSegment.Vertices.Count - 1);
                }
                else if (edge is EdgeArc3)
                {
                    var arcSegment = edge as EdgeArc3;
                    // Arcs whose delta angle is below 1e-3 radians add no triangles.
                    if (arcSegment.Arc.DeltaAngle.Radians < 1e-3)
                    {
                        continue;
                    }
                    // Steps round up unless the fraction is under 0.1, and at least one step is
                    // counted. A 90 degree arc at 30 degrees gives 3.9 and so 3 steps; a 100
                    // degree arc gives 4.23 and so 4 steps.
                    var sweepSteps = Math.Max(1, (int)(Math.Abs(arcSegment.Arc.DeltaAngle.Radians) / tesselation.Radians + 0.9));
                    triangleCount += ((int)Math.Round(Angle.FullCircle / tesselation, MidpointRounding.AwayFromZero) - 1) * 2 * sweepSteps;
                }
            }

            return triangleCount;
        }

    }
    /// <summary>
    /// Compares int pairs by value, so corner keys built separately find the same dictionary entry.
    /// </summary>
    class TupleComparer : IEqualityComparer<Tuple<int, int>>
    {
        public bool Equals(Tuple<int, int> lhs, Tuple<int, int> rhs)
        {
            return lhs.Item1 == rhs.Item1 && lhs.Item2 == rhs.Item2;
        }

        /// <summary>
        /// Plus binds tighter than xor, so the hash is (33 * Item1) xor Item2; (1, 2) hashes to 33
        /// ^ 2 = 35.
        /// </summary>
        public int GetHashCode(Tuple<int, int> tuple)
        {
            return (tuple.Item1 << 5) + tuple.Item1 ^ tuple.Item2;
        }
    }
}
