/*
 * Inspector for a selected library resource that offers deletion of prefab definitions. It
 * supplies the confirmation wording, including a count of affected prefab instances. The delete
 * button hands the selection to the delete controller only when it is a prefab definition.
 */
using System.Collections.Generic;

using VALVIDEX.Controller;

namespace TELSANIA.Resources
{
    public class ResourcesTemplateAdvancedViewController : ResourcesInspectorViewController<ResourceData>
    {
        public const string UserInputMessageHeading = "This will also delete all instances of the prefab and can't be undone.";
        public const string UserInputButtonLabel = "Delete";

        public readonly IResourcesTemplateAdvancedView View;
        public readonly IResourcePrefabDeleteController DeleteController;

        public static string UserInputHeading(PrefabDefinition definition)
        {
            // The cast requires the definition to also be a ResourceData. Any other type throws
            // InvalidCastException.
            return $"Delete Prefab Definition: {((ResourceData)definition).Name}";
        }

        public static string UserInputMessageBody(List<PrefabInstance> instances)
        {
            // For example, a list of three instances gives "Number of instances: 3".
            return $"Number of instances: {instances.Count}";
        }

        public ProgrammeResource ClipboardResource { get; private set; }

        public ResourcesTemplateAdvancedViewController(IResourcesTemplateAdvancedView view, IResourcePrefabDeleteController deleteController, ISelectedResourceData selected) : base(selected)
        {
            View = view;
            DeleteController = deleteController;

            View.OnDeleteButton += OnDeleteButton;
        }

        public override void Dispose()
        {
            base.Dispose();

            View.OnDeleteButton -= OnDeleteButton;
        }

        private void OnDeleteButton()
        {
            if (!HasSelected)
            {
                return;
            }

            // Resources that are not prefab definitions are logged as errors, and nothing is
            // deleted.
            if (!(Target is PrefabDefinition prefabDefinition))
            {
                UnityEngine.Debug.LogError($"Can't delete resource because it isn't a prefab: {Target}");
                return;
            }

            // Confirmation and removal of the prefab's instances are left to the delete
            // controller.
            DeleteController.RequestDelete(prefabDefinition);
        }

        protected override void UpdateView(ResourceData target) => View.SetContent(target);
    }
}
