// Stand-in for the RuntimeGizmos TransformGizmo component: keeps its targets and mode, and moves
// the targets when asked, raising the begin/translated/changed/end events around the move. While
// locked, the locked mode applies and a move keeps only the allowed axes (of the locked space).
// A left press handed to it as a pointer handler (at the app's gizmo pointer priority) near one of
// its axis handles (drawn from the targets' pivot or centre, along the world's or the first target's
// axes, seen by the main camera) takes the pointer and, while the button is held, drags the targets
// along that axis, or rotates them about it in Rotate mode, in steps of movementSnap / rotationSnap.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RuntimeGizmos
{
    public class TransformGizmo : MonoBehaviour, ITransformGizmo, IPointerDownHandler
    {
        readonly List<Transform> _targets = new List<Transform>();
        TransformType _type;
        bool _locked;
        TransformType _lockedType;
        TransformSpace _lockedSpace;
        AxisMask _lockedAxes;
        TransformPivot _pivot, _lockedPivot;
        TransformSpace _space;
        const float HandleLength = 0.25f, PickPixels = 10f;
        List<Transform> _dragged;
        Vector3 _dragAxis, _dragPivot, _dragStart;
        float _dragDone;
        bool _dragBegun;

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
        public void SetPivot(TransformPivot pivot) => _pivot = pivot;
        public void SetSpace(TransformSpace space) => _space = space;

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
            _lockedPivot = pivot;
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

        void Update()
        {
            _targets.RemoveAll(t => t == null);
            var camera = Camera.main;
            if (_dragged != null && (!Input.GetMouseButton(0) || camera == null)) EndDrag();
            else if (_dragged != null) Drag(camera);
        }

        /// <summary>A left press on a handle starts its drag and is used, so no handler below the gizmo's takes the pointer.</summary>
        public void OnPointerDown(PointerEventData pointer)
        {
            _targets.RemoveAll(t => t == null);
            var camera = Camera.main;
            if (pointer.button != PointerEventData.InputButton.Left || _targets.Count == 0 || camera == null || TransformType == TransformType.Pan) return;
            BeginDrag(camera);
            if (_dragged != null) pointer.Use();
        }

        /// <summary>The handles' origin: the targets' mean pivot, or the mean centre of their renderers.</summary>
        Vector3 HandlePosition()
        {
            var sum = Vector3.zero;
            foreach (var target in _targets)
            {
                var renderers = target.GetComponentsInChildren<Renderer>();
                var bounds = renderers.Length > 0 ? renderers[0].bounds : default;
                foreach (var renderer in renderers) bounds.Encapsulate(renderer.bounds);
                sum += (_locked ? _lockedPivot : _pivot) == TransformPivot.Center && renderers.Length > 0 ? bounds.center : target.position;
            }
            return sum / _targets.Count;
        }

        void BeginDrag(Camera camera)
        {
            var pivot = HandlePosition();
            var length = HandleLength * Vector3.Distance(camera.transform.position, pivot);
            Vector3 origin = camera.WorldToScreenPoint(pivot), mouse = Input.mousePosition;
            var nearest = PickPixels;
            _dragged = null;
            for (int i = 0; i < 3; i++)
            {
                if (_locked && ((int)_lockedAxes & (1 << i)) == 0) continue;
                var axis = i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;
                if ((_locked ? _lockedSpace : _space) == TransformSpace.Local) axis = _targets[0].rotation * axis;
                var end = camera.WorldToScreenPoint(pivot + axis * length);
                // The mouse's distance on screen from the handle's line.
                Vector2 line = end - origin, along = mouse - origin;
                var distance = (along - line * Mathf.Clamp01(Vector2.Dot(along, line) / Mathf.Max(line.sqrMagnitude, 1e-6f))).magnitude;
                if (origin.z <= 0 || end.z <= 0 || distance >= nearest) continue;
                (nearest, _dragAxis, _dragPivot, _dragged) = (distance, axis, pivot, new List<Transform>(_targets));
            }
            (_dragDone, _dragBegun) = (0, false);
            if (_dragged != null && !MouseOnAxis(camera, out _dragStart)) _dragged = null;
        }

        /// <summary>The mouse ray's point nearest the dragged axis (Move), or its point on the plane about it, from the pivot (Rotate).</summary>
        bool MouseOnAxis(Camera camera, out Vector3 point)
        {
            var ray = camera.ScreenPointToRay(Input.mousePosition);
            if (TransformType == TransformType.Rotate)
            {
                var hit = new Plane(_dragAxis, _dragPivot).Raycast(ray, out var enter);
                point = ray.GetPoint(enter) - _dragPivot;
                return hit;
            }
            var w = _dragPivot - ray.origin;
            float b = Vector3.Dot(_dragAxis, ray.direction), denominator = 1 - b * b;
            point = _dragPivot + _dragAxis * ((b * Vector3.Dot(ray.direction, w) - Vector3.Dot(_dragAxis, w)) / denominator);
            return denominator > 1e-6f;
        }

        void Drag(Camera camera)
        {
            if (!MouseOnAxis(camera, out var point)) return;
            var rotate = TransformType == TransformType.Rotate;
            var amount = rotate ? Vector3.SignedAngle(_dragStart, point, _dragAxis) : Vector3.Dot(point - _dragStart, _dragAxis);
            var snap = rotate ? rotationSnap : movementSnap;
            if (snap > 0) amount = Mathf.Round(amount / snap) * snap;
            if (amount == _dragDone) return;
            if (!_dragBegun) OnSelectedTransforming?.Invoke(_dragged);
            _dragBegun = true;
            foreach (var target in _dragged)
                if (rotate) target.RotateAround(_dragPivot, _dragAxis, amount - _dragDone);
                else target.position += _dragAxis * (amount - _dragDone);
            _dragDone = amount;
            if (!rotate) OnSelectedTranslated?.Invoke(_dragged);
            OnSelectedTransformChanged?.Invoke(_dragged);
        }

        void EndDrag()
        {
            var dragged = _dragged;
            _dragged = null;
            if (_dragBegun) OnSelectedTransformed?.Invoke(dragged);
        }
    }
}
