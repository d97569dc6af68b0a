// Stand-in for RuntimeGizmos.ITransformGizmo: the gizmo as the parts drive it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RuntimeGizmos
{
    public interface ITransformGizmo
    {
        IReadOnlyCollection<Transform> Targets { get; }
        bool HasSelection { get; }
        TransformType TransformType { get; }
        /// <summary>Step a drag snaps to: metres for moves, degrees for rotations.</summary>
        float movementSnap { get; set; }
        float rotationSnap { get; set; }

        event Action<List<Transform>> OnSelectedTransforming;
        event Action<List<Transform>> OnSelectedTransformChanged;
        event Action<List<Transform>> OnSelectedTranslated;
        event Action<List<Transform>> OnSelectedTransformed;

        void SetTransformType(TransformType type);
        void SetPivot(TransformPivot pivot);
        void SetSpace(TransformSpace space);
        void AddTargets(IEnumerable<Transform> targets);
        void RemoveTarget(Transform target);
        void AddOrRemoveTarget(Transform target, bool add);
        void ClearTargets();
        void Lock(TransformSpace space, TransformType type, TransformPivot pivot, CenterType center, AxisMask axes);
        void UnLock();
        void TranslateObjects(Vector3 translation);
    }
}
