/*
 * Declares a component that builds filter rows from a template item, adds or removes rows, and
 * raises add and remove events.
 */
using System;
using Deets;

public interface IPDSFilterViewSet : IComponent
{
	event Action OnAddFilter;
	event Action OnRemove;
	/// <summary>
	/// Returns the new row, so the caller can keep it and later pass it to RemoveFilter.
	/// </summary>
	IPDSFilterViewSetItem AddFilter(PdsFilter filter, IPdsFilterValuesSorted pdsFilterValues);
	void Initialise(IPDSFilterViewSetItem filterTemplate);
	void RemoveFilter(IPDSFilterViewSetItem filter);
	IPDSFilterViewSetItem FilterTemplate { get; }
}
