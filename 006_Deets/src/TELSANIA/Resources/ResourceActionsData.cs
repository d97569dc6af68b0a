using Deets;

namespace TELSANIA.Resources
{
    /// <summary>
    /// Panel listing the resource actions offered for the selected resources.
    /// </summary>
    public class ResourceActionsData : IInspectorItemData
    {
        public string PanelName => "Resource Actions";
        public InspectorPanelPriority PanelPriority => InspectorPanelPriority.ResourceActions;

        [DisplayName("")]
        public NamedActionList Actions = new();
    }
}
