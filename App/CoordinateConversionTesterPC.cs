/*
 * Round-trip rotation test for the PC build: it waits for the high-precision root, then converts a
 * rotation into universe space and back before comparing the two.
 */
using System;
using System.Collections;
using Unity.Mathematics;
using UnityEngine;

public class CoordinateConversionTesterPC : CoordinateConversionTester
{
    protected override IEnumerator WaitForGIS()
    {
        // An identity world matrix is treated as not ready yet, so polling continues one frame at
        // a time.
        while (!GisExtensions.HasHPRoot || GisExtensions.HPRoot.WorldMatrix.Equals(double4x4.identity))
            yield return null;
    }

    protected override void VbToUniverseRotation(VbRotation rotation, double3 universePosition)
    {
        var heading = rotation.ToUniverseRotation(universePosition);
        var test = GisExtensions.ToWorldRotation(heading).ToVbRotation(universePosition);

        AssertSimilarity(rotation, test, 360f, "VbToUniverseRotation");
    }
}
