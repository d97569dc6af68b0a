/*
 * A filter popup built from filter sets.
 */
using System;

public interface IPDSFilterView : IPopup {
	event Action OnClose;
	event Action OnClear;
	event Action OnApply;
	event Action OnAddFilterSet;

	/// <summary>
	/// Adds a filter set and returns its view, which RemoveFilterSet takes back.
	/// </summary>
	IPDSFilterViewSet AddFilterSet();
	void RemoveFilterSet(IPDSFilterViewSet filterSet);
	void Clear();

	IPDSFilterViewSet PDSFilterViewSet { get; }
	IPDSFilterViewSetItem PDSFilterViewSetItem { get; }
}
