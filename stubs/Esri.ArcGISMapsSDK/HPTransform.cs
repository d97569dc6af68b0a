// Stand-in for the Esri HPFramework: a transform kept in universe space. The Unity transform holds
// the value; a universe position or rotation that is set waits until UpdateUnityTransformWorldSpace
// (or the next LateUpdate) to be written to it. The universe position written keeps its double
// precision while the Unity transform stays where it was written.
using Unity.Mathematics;
using UnityEngine;

namespace Esri.HPFramework
{
    [DisallowMultipleComponent]
    public class HPTransform : MonoBehaviour
    {
        private double3 _universePosition;
        private quaternion _universeRotation = quaternion.identity;
        private bool _positionPending;
        private bool _rotationPending;
        private Vector3? _writtenPosition;

        private HPRoot Root => GetComponentInParent<HPRoot>();

        public double3 UniversePosition
        {
            get
            {
                if (_positionPending || _writtenPosition?.Equals(transform.position) == true) return _universePosition;
                var world = HPMath.ToDouble3(transform.position);
                var root = Root;
                return root != null ? root.InverseTransformPoint(world) : world;
            }
            set
            {
                _universePosition = value;
                _positionPending = true;
            }
        }

        public quaternion UniverseRotation
        {
            get
            {
                if (_rotationPending) return _universeRotation;
                quaternion world = transform.rotation;
                var root = Root;
                return root != null ? root.InverseTransformRotation(world) : world;
            }
            set
            {
                _universeRotation = value;
                _rotationPending = true;
            }
        }

        public Vector3 LocalScale
        {
            get => transform.localScale;
            set => transform.localScale = value;
        }

        public Vector3 Forward => (Quaternion)UniverseRotation * Vector3.forward;
        public Vector3 Right => (Quaternion)UniverseRotation * Vector3.right;
        public Vector3 Up => (Quaternion)UniverseRotation * Vector3.up;

        /// <summary>Writes the pending universe position and rotation to the Unity transform.</summary>
        public void UpdateUnityTransformWorldSpace()
        {
            var root = Root;
            if (_positionPending)
            {
                var world = root != null ? root.TransformPoint(_universePosition) : _universePosition;
                transform.position = new Vector3((float)world.x, (float)world.y, (float)world.z);
                _writtenPosition = transform.position;
                _positionPending = false;
            }
            if (_rotationPending)
            {
                transform.rotation = root != null ? root.TransformRotation(_universeRotation) : _universeRotation;
                _rotationPending = false;
            }
        }

        private void LateUpdate()
        {
            UpdateUnityTransformWorldSpace();
        }
    }
}
