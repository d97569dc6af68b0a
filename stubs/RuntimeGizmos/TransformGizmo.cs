// Stand-in for the RuntimeGizmos TransformGizmo component: keeps its targets and mode, and moves
// the targets when asked, raising the begin/translated/changed/end events around the move. While
// locked, the locked mode applies and a move keeps only the allowed axes (of the locked space).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RuntimeGizmos
{
    public class TransformGizmo : MonoBehaviour, ITransformGizmo
    {
        readonly List<Transform> _targets = new List<Transform>();
        TransformType _type;
        bool _locked;
        TransformType _lockedType;
        TransformSpace _lockedSpace;
        AxisMask _lockedAxes;

        public IReadOnlyCollection<Transform> Targets => _targets;
        public bool HasSelection => _targets.Count > 0;
        public TransformType TransformType => _locked ? _lockedType : _type;
        public float movementSnap { get; set; } = 1f;
        public float rotationSnap { get; set; } = 15f;

        public event Action<List<Transform>> OnSelectedTransforming;
        public event Action<List<Transform>> OnSelectedTransformChanged;
        public event Action<List<Transform>> OnSelectedTranslated;
        public event Action<List<Transform>> OnSelectedTransformed;

        public void SetTransformType(TransformType type) => _type = type;

        public void AddTargets(IEnumerable<Transform> targets)
        {
            foreach (var target in targets) AddOrRemoveTarget(target, true);
        }

        public void RemoveTarget(Transform target) => _targets.Remove(target);

        public void AddOrRemoveTarget(Transform target, bool add)
        {
            if (!add) _targets.Remove(target);
            else if (target != null && !_targets.Contains(target)) _targets.Add(target);
        }

        public void ClearTargets() => _targets.Clear();

        public void Lock(TransformSpace space, TransformType type, TransformPivot pivot, CenterType center, AxisMask axes)
        {
            _locked = true;
            _lockedSpace = space;
            _lockedType = type;
            _lockedAxes = axes;
        }

        public void UnLock() => _locked = false;

        public void TranslateObjects(Vector3 translation)
        {
            _targets.RemoveAll(t => t == null);
            if (_targets.Count == 0) return;
            var moved = new List<Transform>(_targets);
            OnSelectedTransforming?.Invoke(moved);
            foreach (var target in moved)
            {
                var delta = translation;
                if (_locked)
                {
                    var local = _lockedSpace == TransformSpace.Local ? target.InverseTransformDirection(delta) : delta;
                    if ((_lockedAxes & AxisMask.X) == 0) local.x = 0;
                    if ((_lockedAxes & AxisMask.Y) == 0) local.y = 0;
                    if ((_lockedAxes & AxisMask.Z) == 0) local.z = 0;
                    delta = _lockedSpace == TransformSpace.Local ? target.TransformDirection(local) : local;
                }
                target.position += delta;
            }
            OnSelectedTranslated?.Invoke(moved);
            OnSelectedTransformChanged?.Invoke(moved);
            OnSelectedTransformed?.Invoke(moved);
        }
    }
}
