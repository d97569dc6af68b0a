namespace TELSANIA.Resources
{
    /// <summary>
    /// Panel listing the resource actions offered for the selected resources.
    /// </summary>
    public class ResourceActionsData : ContextActionsPanelData
    {
        public override string PanelName => "Resource Actions";
        public override InspectorPanelPriority PanelPriority => InspectorPanelPriority.ResourceActions;
    }
}
