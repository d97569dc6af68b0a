/*
 * Keeps the inspector's targets in step with the current selection. A change in the selection asks
 * the view to run a delayed refresh once it is enabled. The refresh copies the selection into a
 * pooled list and hands it to the view. IsOpen and Open look up or create the inspector tab by a
 * fixed content id.
 */
using System;
using System.Collections.Generic;
using WinDocky;

public class SelectionInspectorController : IDisposable
{
	public readonly IInspectorView InspectorView;
	public readonly ISelection Selection;

	public SelectionInspectorController(IInspectorView inspectorView, ISelection selection)
	{
		InspectorView = inspectorView;
		Selection = selection;
		Selection.OnCollectionModified += RefreshViewWhenEnable;
		
		// An initial refresh is requested so the view shows the selection that existed before any
		// change event fires.
		RefreshViewWhenEnable();
	}

	public void Dispose()
	{
		Selection.OnCollectionModified -= RefreshViewWhenEnable;
	}

	private void RefreshViewWhenEnable()
	{
		InspectorView.CallWhenEnabled(DelayedRefreshView);
	}

	private void DelayedRefreshView()
	{
		DelayCall.AddUnique(RefreshView);
	}

	private void RefreshView()
	{
		// Component Destroy waits until the end of the frame, which is problematic if we call this method during `OnDestroy`
		if (InspectorView.IsNullOrDestroyed())
			return;
		
		var targets = ObjectPool.AcquireList<object>();
		// The selection is copied into a pooled list and the list is released after SetTargets
		// returns.
		targets.AddRange(Selection);
		InspectorView.SetTargets(targets);
		ObjectPool.Release(targets);
	}

	public static bool IsOpen()
	{
		// The content id here must match the one used in Open.
		return TabContentManager.Instance.TryGetExistingContentInstance("457a44dd-1a92-41f9-abc6-1c044a991eeb", out var _);
	}
	
	public static void Open()
	{
		// Open inspector
		TabContentManager.Instance.GetOrCreateContentInstanceAndFocus("457a44dd-1a92-41f9-abc6-1c044a991eeb", out var _);
	}
}
