/*
 * A scene component for a path that registers itself with Transformers under its data's GUID and
 * maps poses along the path to and from world space. Create attaches an optional PathRenderer
 * child and wires OnPathChanged to it before assigning Data, so the first assignment already
 * produces a mesh and arrow renderers. The Data setter moves the registration from the old GUID to
 * the new one, applies the stored transform, then raises OnPathChanged. OnEnable and OnDisable add
 * and drop the same registration.
 */
#nullable enable
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;
using TELSANIA;

namespace VALVIDEX
{
    public class PathObject : ShapeObject<PathObject, PathData>, IPathObject
    {
        public static PathObject Create(PathData path, PathRenderer pathRendererPrefab)
        {
            var go = new GameObject("PathObject");

            var pathObject = go.AddComponent<PathObject>();

            // Without a prefab the object has no renderers or colliders, so Renderer falls back to
            // GetComponent and IsHitVisible finds no matching collider.
            if (pathRendererPrefab == null)
            {
                pathObject.Initialise(Array.Empty<Renderer>(), Array.Empty<Collider>());
            }
            else
            {
                var renderer = UnityEngine.Object.Instantiate(pathRendererPrefab, go.transform);

                pathObject.Initialise(new Renderer[] { renderer.Renderer }, new Collider[] { renderer.Collider });
                // The arrows are rebuilt after each data change, so the renderer list is
                // refreshed, and assigning ExtraRenderers applies the current Enabled state to it.
                pathObject.OnPathChanged += (changedPath) =>
                {
                    renderer.OnPathChanged(changedPath, false);
                    pathObject.ExtraRenderers = renderer.GatherArrowRenderers();
                };
            }

            pathObject.Data = path;

            return pathObject;
        }

        public override bool SupportsScatter => true;

        public override PathData Data
        {
            get => base.Data;
            set
            {
                // The old GUID is unregistered before the swap; otherwise that key would keep
                // pointing at this object.
                if (Data != null)
                    Transformers.Instance.TryRemove(Data.GUID, this);

                base.Data = value;

                if (Data != null)
                {
                    Transformers.Instance.Set(Data.GUID, this);

                    var t = gameObject.transform;
                    t.SetHPParent(false);
                    Data.VbTransform.Apply(t, true);
                }

                OnPathChanged(Data);
            }
        }

        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check.
        /// </summary>
        public event Action<PathData> OnPathChanged = a => { };

        protected virtual void OnEnable()
        {
            if (Data != null)
                Transformers.Instance.Set(Data.GUID, this);
        }

        protected virtual void OnDisable()
        {
            if (Data != null)
                Transformers.Instance?.TryRemove(Data.GUID, this);
        }

        /// <summary>
        /// this != null uses Unity's overloaded equality, so a destroyed component also reports
        /// invalid.
        /// </summary>
        public bool IsValid => this != null && Data != null;

        public string DisplayName => Data?.Name;

        ISelectable ITransformer.Selectable => this;
        bool ISceneSelectable.AllowClickThrough => false;

        public float Length => Data.Length;

        public override string ToString()
        {
            return Data?.Name ?? "PathObject(NoData)";
        }

        public void LocalToWorld(Vector3 localPosition, Vector3 localForward, out Vector3 worldPosition, out Quaternion worldRotation)
        {
            worldPosition = transform.TransformPoint(localPosition);
            worldRotation = MathUtilities.SafeLookRotation(transform.TransformDirection(localForward));
        }

        /// <summary>
        /// Treats parameters.Transform as an offset in the path's frame at parameters.Progress. The
        /// offset position is rotated by the path's world rotation there and added to the path
        /// point, the rotations compose, and CoordinateConverter converts the resulting world pose.
        /// </summary>
        public VbTransform LocalToWorld(ITransformer.Parameters parameters)
        {
            // Converting parameters from their local space to this object's local space
            TELSANIA.Resources.Transformer.VbTransformToUnityRaw(parameters.Transform, out var localPosition, out var localRotation);

            // Getting the positon/rotation of the path at the progress
            var point = Data.GetLocalPositionAtProgress(parameters.Progress, out var pathForward);

            // Converting that position and rotation PLUS the converted parameters to world space
            LocalToWorld(point, pathForward, out var worldPosition, out var worldRotation);
            worldPosition += worldRotation * localPosition;
            worldRotation *= localRotation;

            // Converting the world position and rotation to a VbTransform
            return CoordinateConverter.Instance.WorldToVb(worldPosition, worldRotation);
        }

        /// <summary>
        /// Works in the reverse direction: it expresses the given pose relative to the path's world
        /// frame at parameters.Progress. It subtracts the path point, rotates the result by the
        /// inverse rotation, and prefixes that inverse to the pose's rotation.
        /// </summary>
        public VbTransform WorldToLocal(ITransformer.Parameters parameters)
        {
            // Converting parameters from their local space to this object's local space
            var transform = parameters.Transform;
            transform.ToUnity(out var localPosition, out var localRotation);

            // Getting the positon/rotation of the path at the progress
            var point = Data.GetLocalPositionAtProgress(parameters.Progress, out var pathForward);

            // Converting that position and rotation to world space
            LocalToWorld(point, pathForward, out var worldPosition, out var worldRotation);

            var convertedRotation = Quaternion.Inverse(worldRotation);
            var convertedPosition = convertedRotation * (localPosition - worldPosition);
            convertedRotation *= localRotation;

            // Converting the world position and rotation to a VbTransform
            return TELSANIA.Resources.Transformer.VbTransformFromUnityRaw(convertedPosition, convertedRotation);
        }

        /// <summary>
        /// Progress is searched in the path's local space, so the world point is first brought into
        /// this transform's space.
        /// </summary>
        public float GetClosestProgress(VbVector3 worldPosition)
        {
            var localPosition = transform.InverseTransformPoint(worldPosition.ToVector3());
            return Data.GetClosestProgress(localPosition);
        }

        #region IHasTransform

        string IComponent.name => name;
        GameObject IComponent.gameObject => gameObject;

        bool IComponent.enabled
        {
            get => enabled;
            set => enabled = value;
        }

        bool IComponent.TryGetComponent<T>(out T component)
        {
            return TryGetComponent(out component);
        }

        T IComponent.GetComponent<T>()
        {
            return GetComponent<T>();
        }

        T[] IComponent.GetComponents<T>()
        {
            return GetComponents<T>();
        }

        void IComponent.GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            GetComponentsInChildren(includeInactive, results);
        }

        Transform IHasTransform.transform => transform;

        #endregion
    }
}
