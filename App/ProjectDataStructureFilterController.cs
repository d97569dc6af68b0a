/*
 * Runs the PDS filter popup. EditFilter clones the caller's filter, opens a view and builds one
 * view set per filter set; the view's callbacks then edit the cloned PdsFilter objects in place.
 * Apply hands the caller another clone when the edit is empty or valid, and closing clears all
 * state and raises OnPDSViewClosed. The model list and the view stay in step only through the
 * closures that AddFilterSet and AddFilter attach, so each add or remove touches both.
 */
using System;
using VALVIDEX.Controller;

public class ProjectDataStructureFilterController : IProjectDataStructureFilterController, IDisposable
{
    private Action<PdsFilterSetList> _onApply;
    private Action _onCancel;
    private IPDSFilterView _pdsFilterView;

    /// <summary>
    /// IsOpen reads _onApply, which EditFilter sets and OnViewClosed clears.
    /// </summary>
    public bool IsOpen => _onApply != null;
    public event Action OnPDSViewClosed = () => { };

    public readonly IProgrammeDataEventController ProgrammeDataEventController;
    private PdsFilterSetList _pdsFilter = new();

    public ProjectDataStructureFilterController(IProgrammeDataEventController programmeDataEventController)
    {
        ProgrammeDataEventController = programmeDataEventController;
        ProgrammeDataEventController.OnProgrammeRemoved += OnProgrammeRemoved;
    }

    public void Dispose()
    {
        ProgrammeDataEventController.OnProgrammeRemoved -= OnProgrammeRemoved;
    }

    /// <summary>
    /// Any programme removal closes the open dialog, and the flag is ignored.
    /// </summary>
    private void OnProgrammeRemoved(Programme programme, bool _)
    {
        Close();
    }

    /// <summary>
    /// The new set starts empty, so Apply rejects the filter until a filter is added to the set or
    /// the set is removed.
    /// </summary>
    private void OnAddFilterSet()
    {
        var filterSet = new System.Collections.Generic.List<PdsFilter>();
        _pdsFilter.Add(filterSet);
            
        AddFilterSet(filterSet);
    }

    private void OnViewClosed()
    {
        // The cancel callback runs on close only when the dialog was not applied.
        _onCancel?.Invoke();
        _onCancel = null;
        _onApply = null;
        _pdsFilter = null;
        _pdsFilterView = null;
            
        OnPDSViewClosed();
    }

    public void Close()
    {
        if (!_pdsFilterView.IsNullOrDestroyed(true))
        {
            _pdsFilterView.Hide();
        }
    }

    public void Apply()
    {
        // An invalid non-empty filter leaves the dialog open with nothing applied.
        if (_pdsFilter.Count == 0 || PdsFilterSetList.IsValid(_pdsFilter)) // Either we want to clear the pds filter or edit it with a valid one
        {
            _onCancel = null;
            // The caller receives a copy, so its list shares no PdsFilter objects with the one
            // this dialog keeps editing.
            _onApply?.Invoke(Clone(_pdsFilter));
            Close();
        }
    }
        
    /// <summary>
    /// Empties both the model and the view, so a following Apply passes the empty list on and
    /// clears the caller's filter.
    /// </summary>
    private void Clear()
    {
        _pdsFilter.Clear();
        _pdsFilterView.Clear();
    }

    public void EditFilter(PdsFilterSetList pdsFilter, Action<PdsFilterSetList> onApply, Action onCancelOnce)
    {
        _onApply = onApply;
        _onCancel = onCancelOnce;
            
        // Working on a clone means cancelling needs no undo. A null input becomes one set holding
        // one blank filter, so the dialog opens with a row to fill.
        _pdsFilter = Clone(pdsFilter);
        if (_pdsFilter is null)
        {
            _pdsFilter = new PdsFilterSetList { new() { new PdsFilter() } };
        }
            
        _pdsFilterView = IPopupFactory<IPDSFilterView>.Create();
        _pdsFilterView.OnClose += OnViewClosed;
        _pdsFilterView.OnApply += Apply;
        _pdsFilterView.OnClear += Clear;
        _pdsFilterView.OnAddFilterSet += OnAddFilterSet;

        SetupFilter(_pdsFilter);
    }

    /// <summary>
    /// Makes a deep copy with new lists and new PdsFilter objects carrying the same name and value;
    /// null maps to null.
    /// </summary>
    public static PdsFilterSetList Clone(PdsFilterSetList pdsFilterInit)
    {
        if (pdsFilterInit is null) return null;
            
        var pdsFilter = new PdsFilterSetList();

        for (var i = 0; i < pdsFilterInit.Count; i++)
        {
            var filterSet = new System.Collections.Generic.List<PdsFilter>();
            pdsFilter.Add(filterSet);
            foreach (var filter in pdsFilterInit[i])
            {
                filterSet.Add(new PdsFilter { Name = filter.Name, Value = filter.Value });
            }
        }
        return pdsFilter;
    }

    public void SetupFilter(PdsFilterSetList pdsFilter)
    {
        for (int i = 0; i < pdsFilter.Count; i++)
            AddFilterSet(pdsFilter[i]);
    }
        
    private void AddFilterSet(System.Collections.Generic.List<PdsFilter> filterSet)
    {
        var filterSetView = _pdsFilterView.AddFilterSet();
        foreach (var filter in filterSet)
        {
            AddFilter(filterSetView, filterSet, filter);
        }

        // The closures capture this set's view and list, so removal drops exactly the matching
        // pair from the view and from _pdsFilter.
        filterSetView.OnRemove += () => RemoveFilterSet(filterSetView, filterSet);
        filterSetView.OnAddFilter += () =>
        {
            var filter = new PdsFilter();
            filterSet.Add(filter);
            AddFilter(filterSetView, filterSet, filter);
        };
    }

    private void RemoveFilterSet(IPDSFilterViewSet filterSetView, System.Collections.Generic.List<PdsFilter> filterSet)
    {
        _pdsFilterView.RemoveFilterSet(filterSetView);
        _pdsFilter.Remove(filterSet);
    }

    public void AddFilter(IPDSFilterViewSet filterViewSet,
        System.Collections.Generic.List<PdsFilter> filterSet, PdsFilter filter)
    {
        // The view gets the current programme's PdsFilterValues alongside the filter being shown.
        var filterView = filterViewSet.AddFilter(filter, ProgrammeDataEventController.CurrentProgramme.PdsFilterValues);

        // Name and value edits are written straight into the PdsFilter held by _pdsFilter, so
        // Apply sees them without any further sync.
        filterView.OnNameChanged += (name, _) => filter.Name = name;
        filterView.OnValueChanged += (value, _) => filter.Value = value;
        filterView.OnRemove += () => RemoveFilter(filterViewSet, filterView, filterSet, filter);
    }

    public void RemoveFilter(IPDSFilterViewSet filterViewSet, IPDSFilterViewSetItem filterViewSetItem,
        System.Collections.Generic.List<PdsFilter> filterSet, PdsFilter filter)
    {
        filterViewSet.RemoveFilter(filterViewSetItem);
        filterSet.Remove(filter);
    }
}
