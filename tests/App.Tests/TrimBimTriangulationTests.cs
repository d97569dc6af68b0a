/*
 * Triangulates faceted breps with both the smooth and the fast method and checks triangle counts,
 * covered area, facing and normals. SmoothAndFast runs both methods on the same brep. It pairs
 * each mesh with the cross products of its triangles' edges: their lengths sum to twice the
 * covered area, and their Z signs show each triangle's winding.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Technology.TrimBim.Unity;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Shapes;
using Tekla.Common.Geometry.Shapes.Zkit;
using Xunit;

namespace App.Tests
{
    public class TrimBimTriangulationTests
    {
        /// <summary>The face triangulated smooth and fast, each with its triangles' unnormalised normals (twice their
        /// areas).</summary>
        static IEnumerable<(TriangleMesh mesh, List<Vector3> normals)> SmoothAndFast(FacetedBRep brep) =>
            new[] { brep.CreateTriangleMeshSmooth(null), brep.CreateTriangleMeshFast(null) }.Select(mesh =>
            {
                // Follows the corner to its vertex and converts the position to a double-precision
                // vector for the cross product.
                Vector3 At(ushort corner) { var v = mesh.Vertices[mesh.Corners[corner].VertexIndex]; return new Vector3(v.X, v.Y, v.Z); }
                // (v1 - v0) × (v2 - v0) has positive Z when the triangle runs counter-clockwise
                // seen from +Z.
                return (mesh, mesh.Triangles.Select(t => (At(t.V1) - At(t.V0)).Cross(At(t.V2) - At(t.V0))).ToList());
            });

        [Fact]
        public void FacetedBRepWithHole_TriangulatesSmoothAndFast_ToTheFaceLessTheHole()
        {
            // A 4 x 4 face in the XY plane (counter-clockwise, so +Z) with a 1 x 1 hole.
            var brep = new FacetedBRep(new[]
                {
                    new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(4, 4, 0), new Vector3(0, 4, 0),
                    new Vector3(1, 1, 0), new Vector3(2, 1, 0), new Vector3(2, 2, 0), new Vector3(1, 2, 0),
                },
                new[] { new[] { 0, 1, 2, 3 } },
                new Dictionary<int, int[][]> { { 0, new[] { new[] { 4, 7, 6, 5 } } } });

            foreach (var (mesh, normals) in SmoothAndFast(brep))
            {

                // A polygon of n corners with h holes gives n + 2h - 2 triangles: 8 + 2 - 2 = 8.
                Assert.Equal(8, mesh.Triangles.Count);
                // 16 for the face less 1 for the hole.
                Assert.Equal(15.0, normals.Sum(n => n.Length) / 2, 5);
                // Every triangle keeps the face's +Z winding.
                Assert.All(normals, n => Assert.True(n.Z > 0));
                // Every corner's normal is the unit +Z.
                Assert.All(mesh.Corners, c => Assert.Equal(1f, mesh.Normals[c.NormalIndex].Z, 5));
            }
        }

        [Fact]
        public void FourCornerFaceWithAReflexCorner0_TriangulatesSmoothAndFast_WithinItsOutline()
        {
            // An arrowhead of area 6 (counter-clockwise, so +Z): corner 0 at (2, 1) is its notch.
            var brep = new FacetedBRep(new[] { new Vector3(2, 1, 0), new Vector3(4, 0, 0), new Vector3(2, 4, 0), new Vector3(0, 0, 0) },
                new[] { new[] { 0, 1, 2, 3 } }, new Dictionary<int, int[][]>());

            foreach (var (mesh, normals) in SmoothAndFast(brep))
            {

                // Four corners and no hole give 4 - 2 = 2 triangles.
                Assert.Equal(2, mesh.Triangles.Count);
                // Splitting along the 1 to 3 diagonal, which runs outside past the notch, would
                // give triangles of areas 8 and 2, the second wound clockwise. The sum of 6 and
                // the +Z check both catch that split.
                Assert.Equal(6.0, normals.Sum(n => n.Length) / 2, 5);
                Assert.All(normals, n => Assert.True(n.Z > 0));
            }
        }
    }
}
