/*
 * Shared base for inspectors bound to a selected-value proxy. A selection change queues a refresh
 * through DelayCall instead of redrawing at once. The typed UpdateView is called only while
 * something is selected.
 */
using System;

namespace TELSANIA.Resources
{
    public abstract class ResourcesInspectorViewController<TTarget> : IDisposable
    {
        protected abstract void UpdateView(TTarget target);

        public readonly ISelectedProxy<TTarget> Selected;

        public bool HasSelected => Selected.Value is not null;
        public TTarget Target => Selected.Value;

        protected ResourcesInspectorViewController(ISelectedProxy<TTarget> selected)
        {
            Selected = selected;
            Selected.OnValueChanged += OnValueChanged;
        }

        public virtual void Dispose()
        {
            Selected.OnValueChanged -= OnValueChanged;
            // Removes any refresh still queued, so it cannot run against a disposed view.
            DelayCall.UniqueCalls.Remove(UpdateView);
        }

        /// <summary>
        /// Queued with AddUnique rather than called directly.
        /// </summary>
        public void OnValueChanged() => DelayCall.AddUnique(UpdateView);
        public void UpdateView()
        {
            if (HasSelected)
            {
                UpdateView(Target);
            }
        }
    }
}
