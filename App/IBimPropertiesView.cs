/*
 * Views that show categorised properties and raise a cancel event; the PC variant adds
 * sub-selection counts and deferred calls.
 */
using System;
using System.Collections.Generic;

public interface IBimPropertiesView
{
    event Action OnCancelOnce; // submits view for closing
    void ShowCategories(List<BimCategory> categories);
    void ClearView();
}

public interface IBimPropertiesViewPC : IBimPropertiesView, IDeferCallsUntilEnabled
{
    void ShowSubSelectionCount(int count);
}
