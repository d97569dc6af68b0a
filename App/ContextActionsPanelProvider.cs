using System;
using Deets;

/// <summary>
/// Mirrors the selection's context actions into a panel of its own while its kind of thing is selected, refreshing at
/// most once per deferred call, as SelectionContextActionsDataProvider does for the Actions panel.
/// </summary>
public abstract class ContextActionsPanelProvider<TData> : IInspectorDataProvider, IDisposable where TData : ContextActionsPanelData, new()
{
	public readonly ISelectionContextActions ContextActions;
	private TData _data;

	public abstract Feature Feature { get; }

	/// <summary>
	/// Whether the panel's kind of thing is selected.
	/// </summary>
	protected abstract bool HasSelection { get; }

	protected ContextActionsPanelProvider(ISelectionContextActions contextActions)
	{
		ContextActions = contextActions;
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

		if (!HasSelection)
			return;

		_data = data.GetOrCreate<TData>().Value;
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
