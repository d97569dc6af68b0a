/*
 * Declares one filter row component that is set up from a filter and its sorted values, and
 * reports edits and its removal.
 */
using System;
using Deets;

public interface IPDSFilterViewSetItem : IComponent
{
	event Action<string, int> OnNameChanged;
	event Action<string, int> OnValueChanged;
	event Action OnRemove;
	void Init(PdsFilter filter, IPdsFilterValuesSorted pdsFilterValues);
}
