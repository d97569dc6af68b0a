/*
 * Shows the shared selection context actions in an actions panel. It keeps that panel up to date
 * while the selection stays the same.
 */
using System;
using Deets;

public class SelectionContextActionsDataProvider : IInspectorDataProvider, IDisposable
{
	public readonly ISelectionContextActions SelectionContextActions;
	private SelectionContextActionsData _data;

	public Feature Feature => Feature.Full;

	public SelectionContextActionsDataProvider(ISelectionContextActions selectionContextActions)
	{
		SelectionContextActions = selectionContextActions;
	}
	
	public void Dispose()
	{
		SelectionContextActions.OnCollectionModified -= DelayedRefresh;
		DelayCall.UniqueCalls.Remove(Refresh);
	}

	public void ProvideData(InspectorData data)
	{
		// Every call first drops the previous panel, its subscription and any queued refresh, so a
		// refresh for an old selection never writes into a stale panel.
		_data = null;
		SelectionContextActions.OnCollectionModified -= DelayedRefresh;
		DelayCall.UniqueCalls.Remove(Refresh);

		// An empty action store produces no panel and no subscription.
		if (SelectionContextActions.Count <= 0)
			return;
		
		_data = data.GetOrCreate<SelectionContextActionsData>().Value;
		SelectionContextActions.OnCollectionModified += DelayedRefresh;
		DelayedRefresh();
	}

	private void DelayedRefresh()
	{
		// Refreshes are queued with AddUnique and removed by the same method, so several changes
		// before the queued call run produce one refresh.
		DelayCall.AddUnique(Refresh);
	}

	private void Refresh()
	{
		// The list is rebuilt from the whole store rather than updated one item at a time.
		_data.Actions.Clear();
		_data.Actions.SetContents(SelectionContextActions, true);
	}
}
