/*
 * A docked inspector tab that shows panels for target objects, checks for panels by name, swaps
 * panel data, and supports delayed refresh.
 */
using System.Collections.Generic;
using WinDocky;

public interface IInspectorView : IComponent, IHasTransform, IDeferCallsUntilEnabled {
	TabContent TabContent { get; }
	void RefreshDelayed();

	bool HasPanel(string name);
	void SetTargets(List<object> targets);
	void UpdatePanelData(IInspectorItemData oldData, IInspectorItemData newData);
}
