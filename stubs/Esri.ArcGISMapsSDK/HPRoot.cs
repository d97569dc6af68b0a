// Stand-in for the Esri HPFramework: the root of a high-precision hierarchy. It places Unity's
// world space in universe space: universe = RootUniverseRotation * world + RootUniversePosition.
using Esri.ArcGISMapsSDK.Utils.Math;
using Unity.Mathematics;
using UnityEngine;

namespace Esri.HPFramework
{
    [DisallowMultipleComponent]
    public class HPRoot : MonoBehaviour
    {
        private double3 _rootUniversePosition;
        private Quaterniond _rootUniverseRotation = Quaterniond.Identity;

        public double3 RootUniversePosition => _rootUniversePosition;

        /// <summary>Universe-from-world matrix; identity until the root is placed.</summary>
        public double4x4 WorldMatrix { get; private set; } = double4x4.identity;

        /// <summary>Moves the root, keeping every HPTransform below at its universe position.</summary>
        public void SetRootUniverse(double3 position, Quaterniond rotation)
        {
            var transforms = GetComponentsInChildren<HPTransform>(true);
            var kept = new (double3, quaternion)[transforms.Length];
            for (var i = 0; i < transforms.Length; i++)
                kept[i] = (transforms[i].UniversePosition, transforms[i].UniverseRotation);

            _rootUniversePosition = position;
            _rootUniverseRotation = rotation.Normalized();
            WorldMatrix = HPMath.Affine(_rootUniverseRotation, _rootUniversePosition);

            for (var i = 0; i < transforms.Length; i++)
            {
                transforms[i].UniversePosition = kept[i].Item1;
                transforms[i].UniverseRotation = kept[i].Item2;
                transforms[i].UpdateUnityTransformWorldSpace();
            }
        }

        /// <summary>Universe position to world position.</summary>
        public double3 TransformPoint(double3 universePosition)
        {
            return _rootUniverseRotation.Inverse() * (universePosition - _rootUniversePosition);
        }

        /// <summary>World position to universe position.</summary>
        public double3 InverseTransformPoint(double3 worldPosition)
        {
            return _rootUniverseRotation * worldPosition + _rootUniversePosition;
        }

        /// <summary>Universe rotation to world rotation.</summary>
        public quaternion TransformRotation(quaternion universeRotation)
        {
            return (_rootUniverseRotation.Inverse() * universeRotation.ToQuaterniond()).ToQuaternion();
        }

        /// <summary>World rotation to universe rotation.</summary>
        public quaternion InverseTransformRotation(quaternion worldRotation)
        {
            return (_rootUniverseRotation * worldRotation.ToQuaterniond()).ToQuaternion();
        }
    }
}
