/*
 * Shows a pooled marker for each mount point the picker offers, and keeps a map from mount point
 * to marker so single markers can be hidden again or all returned to the pool at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TELSANIA.Resources
{
    public class ResourceMountPointPickerView : MonoBehaviour, IResourceMountPointPickerView
    {
        [field: SerializeField] public ResourceMountPointView ItemTemplate { get; private set; }
        private readonly Dictionary<ResourceMountPoint, ResourceMountPointView> ActiveItems = new();
        private PrefabPool<ResourceMountPointView> _spareItems;
        public int MountPointViewLayer => ItemTemplate.gameObject.layer;

        protected virtual void Awake()
        {
            // The pool is built from the serialized template, and the view moves to the scene root
            // while keeping its local transform values.
            _spareItems = new(ItemTemplate);
            transform.SetParent(null, false);
        }

        public void Add(ResourceMountPoint resourceMountPoint, IDistributableObject mounting)
        {
            // Mount points not available to the object being mounted get no marker.
            if (!resourceMountPoint.IsAvailableTo(mounting))
                return;
            var view = _spareItems.Acquire(transform);
            view.Show(resourceMountPoint);
            // Dictionary.Add throws if the same mount point is added twice without a Remove or
            // Clear in between.
            ActiveItems.Add(resourceMountPoint, view);
        }

        public void Remove(ResourceMountPoint resourceMountPoint)
        {
            if (ActiveItems.TryGetValue(resourceMountPoint, out var view))
            {
                ActiveItems.Remove(resourceMountPoint);
                view.Hide();
            }
        }

        public void Clear()
        {
            foreach (var view in ActiveItems.Values)
            {
                view.Hide();
                // Returned to the pool for reuse by later Add calls.
                _spareItems.Release(view);
            }
            ActiveItems.Clear();
        }
    }
}
