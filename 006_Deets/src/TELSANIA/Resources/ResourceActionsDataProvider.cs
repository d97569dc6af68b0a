using System;
using Deets;

namespace TELSANIA.Resources
{
    /// <summary>
    /// Shows the context actions (the ones ResourceMobilizationActions keeps for library resources, project resources and
    /// their instances) in the resource actions panel while resources are selected.
    /// </summary>
    public class ResourceActionsDataProvider : IInspectorDataProvider, IDisposable
    {
        public Feature Feature => Features.Resources;

        public readonly ISelectionContextActions ContextActions;
        public readonly IResourceDataSelection ResourceDataSelection;
        public readonly IProgrammeResourceSelection ProgrammeResourceSelection;
        public readonly IResourceInstanceSelection ResourceInstanceSelection;

        private ResourceActionsData _data;

        public ResourceActionsDataProvider(ISelectionContextActions contextActions, IResourceDataSelection resourceDataSelection,
            IProgrammeResourceSelection programmeResourceSelection, IResourceInstanceSelection resourceInstanceSelection)
        {
            ContextActions = contextActions;
            ResourceDataSelection = resourceDataSelection;
            ProgrammeResourceSelection = programmeResourceSelection;
            ResourceInstanceSelection = resourceInstanceSelection;
        }

        public void Dispose()
        {
            ContextActions.OnCollectionModified -= DelayedRefresh;
            DelayCall.UniqueCalls.Remove(Refresh);
        }

        public void ProvideData(InspectorData data)
        {
            _data = null;
            ContextActions.OnCollectionModified -= DelayedRefresh;

            if (ResourceDataSelection.IsNullOrEmpty() && ProgrammeResourceSelection.IsNullOrEmpty() && ResourceInstanceSelection.IsNullOrEmpty())
                return;

            _data = data.GetOrCreate<ResourceActionsData>().Value;
            ContextActions.OnCollectionModified += DelayedRefresh;
            DelayedRefresh();
        }

        private void DelayedRefresh()
        {
            DelayCall.AddUnique(Refresh);
        }

        private void Refresh()
        {
            // The selection may have emptied before the deferred call ran.
            if (_data == null)
                return;
            _data.Actions.Clear();
            _data.Actions.SetContents(ContextActions, true);
        }
    }
}
