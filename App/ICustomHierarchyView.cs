/*
 * A popup that lists current properties with a dropdown and reports the chosen index and any
 * deleted group index.
 */
using System;
using System.Collections.Generic;

public interface ICustomHierarchyView : IPopup {
	void Show(string header, List<string> currentProperties, List<string> dropdownOptions, Action<int> onDropDownValueChanged, Action<int> onGroupDeleted);
}
