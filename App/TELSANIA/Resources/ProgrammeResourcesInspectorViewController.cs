/*
 * Base for inspectors of a selected programme resource. It also refreshes the view when the active
 * task changes, or when the resource it is showing is updated elsewhere. Subscriptions are made in
 * the constructor and removed in Dispose after the base unsubscribes.
 */
using VALVIDEX.Utility;
using VALVIDEX.Controller;

namespace TELSANIA.Resources
{
    public abstract class ProgrammeResourcesInspectorViewController : ResourcesInspectorViewController<ProgrammeResource>
    {
        public readonly IActiveTask ActiveTask;
        public readonly IProgrammeDataEventController Events;

        protected ProgrammeResourcesInspectorViewController(IActiveTask activeTask, IProgrammeDataEventController events, ISelectedProgrammeResource selected) : base(selected)
        {
            ActiveTask = activeTask;
            Events = events;

            // The parameterless UpdateView refreshes straight away and does nothing when no
            // resource is selected.
            ActiveTask.OnValueChanged += UpdateView;
            Events.OnResourceUpdated += OnResourceUpdated;
        }

        public override void Dispose()
        {
            base.Dispose();

            ActiveTask.OnValueChanged -= UpdateView;
            Events.OnResourceUpdated -= OnResourceUpdated;
        }

        public void OnResourceUpdated(ProgrammeResource resource)
        {
            // Updates to other resources are ignored, so only the resource on display triggers a
            // redraw.
            if (HasSelected && resource == Target)
            {
                UpdateView();
            }
        }
    }
}
