namespace TELSANIA.Resources
{
    /// <summary>
    /// Shows the context actions (the ones ResourceMobilizationActions keeps for library resources, project resources and
    /// their instances) in the resource actions panel while resources are selected.
    /// </summary>
    public class ResourceActionsDataProvider : ContextActionsPanelProvider<ResourceActionsData>
    {
        public override Feature Feature => Features.Resources;

        public readonly IResourceDataSelection ResourceDataSelection;
        public readonly IProgrammeResourceSelection ProgrammeResourceSelection;
        public readonly IResourceInstanceSelection ResourceInstanceSelection;

        protected override bool HasSelection =>
            !(ResourceDataSelection.IsNullOrEmpty() && ProgrammeResourceSelection.IsNullOrEmpty() && ResourceInstanceSelection.IsNullOrEmpty());

        public ResourceActionsDataProvider(ISelectionContextActions contextActions, IResourceDataSelection resourceDataSelection,
            IProgrammeResourceSelection programmeResourceSelection, IResourceInstanceSelection resourceInstanceSelection) : base(contextActions)
        {
            ResourceDataSelection = resourceDataSelection;
            ProgrammeResourceSelection = programmeResourceSelection;
            ResourceInstanceSelection = resourceInstanceSelection;
        }
    }
}
