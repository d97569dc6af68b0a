// Stand-in for the Esri HPFramework: high-precision helpers.
using Esri.ArcGISMapsSDK.Utils.Math;
using Unity.Mathematics;
using UnityEngine;

namespace Esri.HPFramework
{
    public static class HPMath
    {
        public static double3 ToDouble3(Vector3 v) => new double3(v.x, v.y, v.z);

        /// <summary>The rotation part of an affine matrix (its columns normalised).</summary>
        public static quaternion GetRotation(double4x4 m)
        {
            return Quaterniond.FromColumns(Normalize(m.c0.xyz), Normalize(m.c1.xyz), Normalize(m.c2.xyz)).ToQuaternion();
        }

        internal static double3 Normalize(double3 v) => v / System.Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);

        internal static double4x4 Affine(Quaterniond rotation, double3 translation)
        {
            var c0 = rotation * new double3(1, 0, 0);
            var c1 = rotation * new double3(0, 1, 0);
            var c2 = rotation * new double3(0, 0, 1);
            return new double4x4(new double4(c0, 0), new double4(c1, 0), new double4(c2, 0), new double4(translation, 1));
        }
    }
}
