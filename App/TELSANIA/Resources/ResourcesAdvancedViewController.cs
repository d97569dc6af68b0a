/*
 * Edits the selected programme resource in an inspector view. Edit unlocks the view, Accept writes
 * the view's values back through UpdateResource, and Reset reloads the target. Copy and Paste move
 * a snapshot of the current values, including unsaved edits, through ClipboardResource.
 */
using VALVIDEX.Controller;

namespace TELSANIA.Resources
{
    public class ResourcesAdvancedViewController : ProgrammeResourcesInspectorViewController
    {
        public readonly IResourcesAdvancedView View;
        public readonly IProgrammeDataController ProgrammeDataController;

        /// <summary>
        /// Holds a snapshot made by Copy. It stays null until the first copy.
        /// </summary>
        public ProgrammeResource ClipboardResource { get; private set; }

        public ResourcesAdvancedViewController(IResourcesAdvancedView view, IProgrammeDataController programmeDataController, IActiveTask activeTask, IProgrammeDataEventController events, ISelectedProgrammeResource selected) : base(activeTask, events, selected)
        {
            View = view;
            ProgrammeDataController = programmeDataController;

            View.OnEditButton += OnEditButton;
            View.OnAcceptButton += OnAcceptButton;
            View.OnResetButton += OnResetButton;
            View.OnCopyButton += OnCopyButton;
            View.OnPasteButton += OnPasteButton;
        }

        public override void Dispose()
        {
            base.Dispose();

            View.OnEditButton -= OnEditButton;
            View.OnAcceptButton -= OnAcceptButton;
            View.OnResetButton -= OnResetButton;
            View.OnCopyButton -= OnCopyButton;
            View.OnPasteButton -= OnPasteButton;
        }

        private void OnEditButton()
        {
            View.IsInteractable = true;
            // Paste becomes available only once something has been copied.
            View.SetPasteButtonInteractable(ClipboardResource is not null);
        }

        private void OnAcceptButton()
        {
            if (!HasSelected)
            {
                return;
            }

            var programmeResource = new ProgrammeResourceUpdateData();
            // The update data starts as a copy of the target, so fields the view does not apply
            // keep their stored values.
            programmeResource.CopyFrom(Target);
            View.ApplyTo(programmeResource);

            ProgrammeDataController.UpdateResource(programmeResource);
            // The view is locked again only after the update has been submitted.
            View.IsInteractable = false;
        }

        private void OnResetButton()
        {
            if (!HasSelected)
            {
                return;
            }

            View.SetContent(Target, true);
        }

        private void OnCopyButton()
        {
            if (!HasSelected)
            {
                return;
            }

            var programmeResource = new ProgrammeResource();
            programmeResource.CopyFrom(Target);
            // The view's current values are layered over the target copy, so unsaved edits end up
            // in the clipboard.
            View.ApplyTo(programmeResource);
            // Paste is enabled only when the view is editable.
            View.SetPasteButtonInteractable(View.IsInteractable);
            ClipboardResource = programmeResource;
        }

        private void OnPasteButton()
        {
            View.SetContent(ClipboardResource, false);
            // Paste is disabled after use, so one paste is allowed per copy or edit.
            View.SetPasteButtonInteractable(false);
        }

        protected override void UpdateView(ProgrammeResource target) => View.SetContent(target, true);
    }
}
