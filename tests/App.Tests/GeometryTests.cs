/*
 * Tests that Triangulator splits a concave polygon into triangles covering its area, and that
 * CompressedIntArray round-trips values through Base64.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The geometry helpers.</summary>
public class GeometryTests
{
    [Fact]
    public void TriangulatorCutsAConcavePolygonIntoTrianglesOfItsArea()
    {
        // An L shape of area 3 in the XZ plane, counter-clockwise.
        var points = new List<Vector2> { new(0, 0), new(2, 0), new(2, 1), new(1, 1), new(1, 2), new(0, 2) };
        var indices = new List<int>();
        Triangulator.Triangulate(points, indices, out bool isRightSide);

        Assert.True(isRightSide);
        // A simple polygon with 6 vertices splits into 6 - 2 = 4 triangles, with 3 indices each.
        Assert.Equal(4 * 3, indices.Count);
        float area = 0;
        for (int i = 0; i < indices.Count; i += 3)
        {
            Vector2 a = points[indices[i]], b = points[indices[i + 1]], c = points[indices[i + 2]];
            // Half the absolute cross product gives each triangle's area. The sum must be 3, a 2x2
            // square minus its 1x1 corner.
            area += Mathf.Abs((b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y)) / 2;
        }
        Assert.Equal(3f, area, 4);
        // The sign of the area follows the winding direction, so only its magnitude is compared.
        Assert.Equal(3f, Mathf.Abs(Triangulator.CalculateSignedArea(points)), 4);
    }

    [Fact]
    public void CompressedIntArrayRoundTripsRunsAndJumpsThroughBase64()
    {
        // Mixes a consecutive run, jumps, a drop back, a negative value and a large value.
        var values = new[] { 1, 2, 3, 4, 5, 100, 101, 7, -3, 250000 };
        var encoded = new CompressedIntArray(values).Base64;

        Assert.Equal(values, new CompressedIntArray(encoded).Values);
        // A null string gives null Values instead of an empty array.
        Assert.Null(new CompressedIntArray((string)null).Values);
    }
}
