/*
 * Connects selection to a transform gizmo: selected objects that are transformable, or paired with
 * a transformable, become gizmo targets. Gizmo events are passed on to those transformables
 * through BeginTransforming and EndTransforming, then republished as this controller's own events.
 * A map from Transform to transformable is filled when the gizmo accepts a target and emptied when
 * it releases one, and lookups fall back to a component proxy on the Transform. The nested
 * GroundSnapController moves selected objects onto terrain, scene surfaces, the origin or the view
 * centre, wrapping its batch moves in the same begin and end handlers.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Utility;
using UnityEngine;

namespace VALVIDEX.Placement
{
    /// <summary>
    /// Subscribes to four gizmo events and to select/deselect in the constructor; Dispose removes
    /// every one of them.
    /// </summary>
    public class TransformableController : ITransformableController, IDisposable
    {
        public readonly ITransformGizmoController TransformGizmo;
        public readonly ISelection Selection;
        public readonly ISelectableTransformables SelectableTransformables;

        public TransformableController(
            ITransformGizmoController transformGizmo,
            ISelection selection,
            ISelectableTransformables selectableTransformables)
        {
            TransformGizmo = transformGizmo;
            Selection = selection;
            SelectableTransformables = selectableTransformables;

            // The private handlers notify transformables before this controller's own subscribers
            // hear the event.
            TransformGizmo.TransformGizmo.OnSelectedTransforming += OnSelectedTransformingInternal;
            TransformGizmo.TransformGizmo.OnSelectedTransformChanged += OnSelectedTransformChangedInternal;
            TransformGizmo.TransformGizmo.OnSelectedTranslated += OnSelectedTranslatedInternal;
            TransformGizmo.TransformGizmo.OnSelectedTransformed += OnSelectedTransformedInternal;

            Selection.AddEvents(OnSelected, OnDeselected);
        }

        /// <summary>
        /// Each event starts with an empty handler, so Invoke never meets null even when nothing
        /// has subscribed.
        /// </summary>
        public event Action<IReadOnlyCollection<Transform>> OnSelectedTransforming = _ => { };
        public event Action<IReadOnlyCollection<Transform>> OnSelectedTransformChanged = _ => { };
        public event Action<IReadOnlyCollection<Transform>> OnSelectedTranslated = _ => { };
        public event Action<IReadOnlyCollection<Transform>> OnSelectedTransformed = _ => { };

        /// <summary>
        /// Keys are only the transforms the gizmo accepted as targets; an entry is removed when the
        /// gizmo reports that it released that target.
        /// </summary>
        private readonly Dictionary<Transform, ITransformableObject> TransformToTransformable = new();

        public void Dispose()
        {
            TransformGizmo.TransformGizmo.OnSelectedTransforming -= OnSelectedTransformingInternal;
            TransformGizmo.TransformGizmo.OnSelectedTransformChanged -= OnSelectedTransformChangedInternal;
            TransformGizmo.TransformGizmo.OnSelectedTranslated -= OnSelectedTranslatedInternal;
            TransformGizmo.TransformGizmo.OnSelectedTransformed -= OnSelectedTransformedInternal;

            Selection.RemoveEvents(OnSelected, OnDeselected);
        }

        private void OnSelectedTransformingInternal(IReadOnlyCollection<Transform> selected)
        {
            foreach (Transform transform in selected)
            {
                // Transforms missing from the map fall back to TryGetComponentProxy; a transform
                // with neither is skipped but still included in the event.
                if (TransformToTransformable.TryGetValue(transform, out ITransformableObject transformable)
                    || transform.TryGetComponentProxy(out transformable))
                    transformable.BeginTransforming();
            }
            
            // Subscribers are notified only after every BeginTransforming call.
            OnSelectedTransforming.Invoke(selected);
        }

        private void OnSelectedTransformChangedInternal(IReadOnlyCollection<Transform> selected)
        {
            OnSelectedTransformChanged.Invoke(selected);
        }

        private void OnSelectedTranslatedInternal(IReadOnlyCollection<Transform> selected)
        {
            OnSelectedTranslated.Invoke(selected);
        }

        private void OnSelectedTransformedInternal(IReadOnlyCollection<Transform> selected)
        {
            // Everything in this block runs inside the context from
            // UndoRedoGroup.OpenFirstContext, including the subscribers of both events. The
            // context is disposed when the block ends.
            using (IUndoRedoGroup.Context undoRedoGroup = UndoRedoGroup.OpenFirstContext())
            {
                foreach (Transform transform in selected)
                {
                    if (TransformToTransformable.TryGetValue(transform, out ITransformableObject transformable)
                        || transform.TryGetComponentProxy(out transformable))
                        transformable.EndTransforming();
                }

                // The change event fires once more before OnSelectedTransformed, so change
                // listeners also see the final state.
                OnSelectedTransformChanged.Invoke(selected);
                OnSelectedTransformed.Invoke(selected);
            }
        }

        private void OnSelected(ISelectable selectable)
        {
            // A selectable that is itself transformable is used directly; otherwise the
            // SelectableTransformables pairing is consulted. Any other selectable is ignored.
            if (selectable is ITransformableObject transformable
                || SelectableTransformables.Pairs.TryGetValue(selectable, out transformable))
                OnSelected(transformable);
        }

        private void OnDeselected(ISelectable selectable)
        {
            // When IsNullOrDestroyed(false) reports the selectable gone, nothing is removed from
            // the gizmo or the map here.
            if (selectable.IsNullOrDestroyed(false)) return;

            if (selectable is ITransformableObject transformable
                || SelectableTransformables.Pairs.TryGetValue(selectable, out transformable))
                OnDeselected(transformable);
        }

        private void OnSelected(ITransformableObject transformable)
        {
            Transform selectedTransform = transformable.transform;
            // The map gains an entry only when AddTarget reports success, which keeps it matched
            // to the gizmo's targets.
            if (TransformGizmo.AddTarget(selectedTransform, transformable.Feature))
                TransformToTransformable[selectedTransform] = transformable;
        }

        private void OnDeselected(ITransformableObject transformable)
        {
            Transform selectedTransform = transformable.transform;
            // The entry is dropped only when RemoveTarget reports success.
            if (TransformGizmo.RemoveTarget(selectedTransform))
                TransformToTransformable.Remove(selectedTransform);
        }
        
        /// <summary>
        /// Snaps selected transformables so the bottom centre of their renderer bounds lands on
        /// terrain, on a scene surface, at the world origin or at the terrain under the view
        /// centre. Ctrl+G triggers the terrain move, and a Shift+Ctrl gizmo translate triggers the
        /// scene-surface move.
        /// </summary>
        public class GroundSnapController : IDisposable, IKeyInputHandler
        {
            public readonly IKeyInputManager KeyInput;
            public readonly IMainCamera MainCamera;
            public readonly IModifierKeys ModifierKeys;
            public readonly ITransformableSelection Selection;
            public readonly ITerrainRaycaster TerrainRaycaster;
            public readonly ISceneRaycaster SceneRaycaster;
            public readonly TransformableController TransformableController;

            public GroundSnapController(IKeyInputManager keyInput, IMainCamera mainCamera, IModifierKeys modifierKeys, ITransformableSelection selection,
                ITerrainRaycaster terrainRaycaster, ISceneRaycaster sceneRaycaster, TransformableController transformableController)
            {
                KeyInput = keyInput;
                MainCamera = mainCamera;
                ModifierKeys = modifierKeys;
                Selection = selection;
                TerrainRaycaster = terrainRaycaster;
                SceneRaycaster = sceneRaycaster;
                TransformableController = transformableController;

                // Both are undone in Dispose.
                KeyInput.AddHandler(this);
                // Listens to the outer controller's translate event, which fires while the gizmo
                // drags.
                TransformableController.OnSelectedTranslated += OnClaimedTranslatedInternal;
            }

            public void Dispose()
            {
                KeyInput.RemoveHandler(this);
                TransformableController.OnSelectedTranslated -= OnClaimedTranslatedInternal;
            }
            
            /// <summary>
            /// Moves shorter than about 0.224 units are rejected, because the check compares the
            /// squared length with 0.05. For example, from (0,0,0) to (0,0.2,0) the squared length
            /// is 0.04, so there is no move.
            /// </summary>
            private static bool TryGetMove(Vector3 from, Vector3 to, out Vector3 move)
            {
                move = to - from;

                if (move.sqrMagnitude < 0.05f)
                {
                    return false;
                }

                return true;
            }

            private void OnClaimedTranslatedInternal(IReadOnlyCollection<Transform> transforms)
            {
                // Both Shift and Control must be held; otherwise the translate passes through
                // untouched.
                if (!ModifierKeys.Shift) return;

                if (!ModifierKeys.Control)
                    return;
            
                using PooledList<object> ignore = PooledList<object>.Acquire();
            
                using PooledList<ITransformableObject> movedTransformables = PooledList<ITransformableObject>.Acquire();
            
                // Colliders of every translated transformable go into ignore, including those
                // Enforce rejects; only transformables for which FeatureEnforcer.Enforce returns
                // non-null are moved.
                foreach (Transform transform in transforms)
                    if (transform.TryGetComponentProxy(out ITransformableObject transformable))
                    {
                        ignore.AddRange(transformable.Colliders);
                    
                        if (FeatureEnforcer.Enforce(transformable) != null)
                        {
                            movedTransformables.Add(transformable);
                        }
                    }

                // Moves start only after ignore is complete, so each raycast receives the
                // colliders of every translated object.
                foreach (ITransformableObject transformable in movedTransformables)
                {
                    MoveToRoof(transformable, ignore);
                }
            }

            private void MoveToRoof(ITransformableObject transformable, ICollection<object> ignore)
            {
                    // Without renderer bounds there is no base point, so the object stays put.
                    if (!transformable.Renderers.TryGetBounds(out Bounds bounds))
                        return;
            
                    // The base point is the centre of the bounds' bottom face.
                    Vector3 bottomPoint = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
                    // The ray starts 100 units above the base and points down; for a base at y = 2
                    // it starts at y = 102.
                    Ray ray = new Ray(bottomPoint + Vector3.up * 100, Vector3.down);
                    // The scene raycaster receives the collected ignore list, unlike the terrain
                    // raycasts below.
                    VBRaycastHit terrainHit = SceneRaycaster.RayCast(ray, layerMask: -5, ignore);
                    if (!terrainHit.IsValid)
                        return;
            
                    if (!TryGetMove(bottomPoint, terrainHit.Point, out Vector3 move))
                        return;
            
                    // The full offset is applied, so the base centre ends at the hit point.
                    transformable.transform.position += move;
            }

            /// <summary>
            /// Returns a pooled list that the caller must dispose; the callers below use using for
            /// this.
            /// </summary>
            private PooledList<ITransformableObject> GetEnforcedTransformables()
            {
                PooledList<ITransformableObject> transformables = PooledList<ITransformableObject>.Acquire();

                foreach (ITransformableObject transformable in Selection)
                    if (FeatureEnforcer.Enforce(transformable) != null)
                        transformables.Add(transformable);

                return transformables;
            }

            /// <summary>
            /// Also a pooled list that the caller owns and disposes.
            /// </summary>
            private PooledList<Transform> GetTransforms(ICollection<ITransformableObject> transformables)
            {
                PooledList<Transform> transforms = PooledList<Transform>.Acquire();

                foreach (ITransformableObject transformable in transformables)
                    transforms.Add(transformable.transform);

                return transforms;
            }

            /// <summary>
            /// Passes the moves through the outer controller's begin and end handlers, so
            /// transformables get Begin/EndTransforming, the end work runs in one undo/redo
            /// context, and listeners hear the same events as for a gizmo edit.
            /// </summary>
            public void MoveSelectedToTerrain()
            {
                using PooledList<ITransformableObject> transformables = GetEnforcedTransformables();
                using PooledList<Transform> transforms = GetTransforms(transformables);

                // Must come before the moves so that BeginTransforming sees the starting
                // positions.
                TransformableController.OnSelectedTransformingInternal(transforms);
                foreach (ITransformableObject transformable in transformables)
                    MoveToTerrain(transformable);
                TransformableController.OnSelectedTransformedInternal(transforms);
            }

            /// <summary>
            /// Called directly, this moves the object without the begin/end notifications.
            /// </summary>
            public void MoveToTerrain(ITransformableObject transformable)
            {
                if (!transformable.Renderers.TryGetBounds(out Bounds bounds))
                    return;

                Vector3 bottomPoint = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
                Ray ray = new Ray(bottomPoint + Vector3.up * 100, Vector3.down);
                // The terrain raycaster gets no ignore list.
                VBRaycastHit terrainHit = TerrainRaycaster.RayCast(ray);
                if (!terrainHit.IsValid)
                    return;

                if (!TryGetMove(bottomPoint, terrainHit.Point, out Vector3 move))
                    return;

                transformable.transform.position += move;
            }

            public void MoveSelectedToProjectOrigin()
            {
                using PooledList<ITransformableObject> transformables = GetEnforcedTransformables();
                using PooledList<Transform> transforms = GetTransforms(transformables);

                TransformableController.OnSelectedTransformingInternal(transforms);
                foreach (ITransformableObject transformable in transformables)
                    MoveToProjectOrigin(transformable);
                TransformableController.OnSelectedTransformedInternal(transforms);
            }

            /// <summary>
            /// Moves the base centre to the world origin; for example, a base at (10,2,5) gets a
            /// move of (-10,-2,-5).
            /// </summary>
            private static void MoveToProjectOrigin(ITransformableObject transformable)
            {
                if (!transformable.Renderers.TryGetBounds(out Bounds bounds))
                    return;

                Vector3 bottomPoint = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);

                // A base already within about 0.224 units of the origin is left where it is.
                if (!TryGetMove(bottomPoint, Vector3.zero, out Vector3 move))
                    return;

                transformable.transform.position += move;
            }

            public void MoveSelectedToView()
            {
                using PooledList<ITransformableObject> transformables = GetEnforcedTransformables();
                using PooledList<Transform> transforms = GetTransforms(transformables);

                TransformableController.OnSelectedTransformingInternal(transforms);
                foreach (ITransformableObject transformable in transformables)
                    MoveToView(transformable);
                TransformableController.OnSelectedTransformedInternal(transforms);
            }

            private void MoveToView(ITransformableObject transformable)
            {
                if (!transformable.Renderers.TryGetBounds(out Bounds bounds))
                    return;

                // The ray is cast from the centre of the viewport.
                Ray centerOfViewRay = MainCamera.Camera.ViewportPointToRay(new Vector2(0.5f, 0.5f));
                VBRaycastHit terrainHit = TerrainRaycaster.RayCast(centerOfViewRay);
                if (!terrainHit.IsValid)
                    return;

                // Every selected object aims at the same hit point, so several objects end with
                // their base centres at one spot.
                Vector3 bottomPoint = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);

                if (!TryGetMove(bottomPoint, terrainHit.Point, out Vector3 move))
                    return;

                transformable.transform.position += move;
            }

            KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.GroundSnap;

            /// <summary>
            /// Only G is registered with the key input manager.
            /// </summary>
            KeyCode[] IKeyInputHandler.KeysHandled { get; } =
            {
                KeyCode.G
            };

            void IKeyInputHandler.OnKeyEvent(KeyInputEvent keyEvent)
            {
                // Only presses with Control held are handled; other phases or a missing Control
                // return without consuming the event.
                if (keyEvent.Phase != KeyInputPhase.Pressed || !keyEvent.Control)
                    return;

                if (keyEvent.Key == KeyCode.G)
                {
                    MoveSelectedToTerrain();
                }
                else
                {
                    // Any other key is logged and left unused.
                    UtilityLogger.LogUnhandled(keyEvent.Key);
                    return;
                }

                // The event is marked used only after the terrain snap has run.
                keyEvent.Use();
            }
        }
    }
}
