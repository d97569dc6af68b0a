/*
 * Edits filter sets in a view that can be opened, applied and closed, adding and removing filter
 * rows together with the matching filter in its list.
 */
using System;
using System.Collections.Generic;

public interface IProjectDataStructureFilterController
{
    public event Action OnPDSViewClosed;
    public bool IsOpen { get; }
    public void Close();
    public void Apply();
    public void SetupFilter(PdsFilterSetList pdsFilter);
    /// <summary>
    /// onApply receives a PdsFilterSetList, while onCancelOnce takes no arguments.
    /// </summary>
    public void EditFilter(PdsFilterSetList pdsFilter, Action<PdsFilterSetList> onApply, Action onCancelOnce);
    public void AddFilter(IPDSFilterViewSet filterViewSet, List<PdsFilter> filterSet, PdsFilter filter);
    /// <summary>
    /// Takes both the view row and the PdsFilter, so the view set and the filter list can be kept
    /// in step.
    /// </summary>
    public void RemoveFilter(IPDSFilterViewSet filterViewSet, IPDSFilterViewSetItem filterViewSetItem, List<PdsFilter> filterSet, PdsFilter filter);
}
