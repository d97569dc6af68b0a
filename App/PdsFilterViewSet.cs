/*
 * Represents one group of filter rows inside the filter popup. Initialise must be called before
 * AddFilter, since it wires the remove and add buttons to events and stores the row template that
 * AddFilter clones under ContentRoot. Each call to Initialise adds another pair of listeners.
 */
using System;
using VALVIDEX;
using UnityEngine;
using UnityEngine.UI;

public class PDSFilterViewSet : MonoBehaviour, IPDSFilterViewSet
{
    [field: Header("Buttons")]
    [field: SerializeField]
    public Button         RemoveButton            { get; private set; }
    [field: SerializeField]
    public Button         AddFilterButton         { get; private set; }

    [field: Header("Content Root")]
    [field: SerializeField]
    public RectTransform  ContentRoot             { get; private set; }

    [field: Header("Colour Changing Items")]
    [field: SerializeField]
    public Image[]        ColourChangingImages    { get; private set; }

    public event Action OnRemove = () => {};
    public event Action OnAddFilter = () => {};

    IPDSFilterViewSetItem IPDSFilterViewSet.FilterTemplate => _filterTemplate;
    private PDSFilterViewSetItem _filterTemplate;

    public void Initialise(IPDSFilterViewSetItem filterTemplate)
    {
        RemoveButton.onClick.AddListener(() => OnRemove());
        AddFilterButton.onClick.AddListener(() => OnAddFilter());

        // The cast requires the template to be the concrete PDSFilterViewSetItem.
        _filterTemplate = (PDSFilterViewSetItem)filterTemplate;
    }

    public IPDSFilterViewSetItem AddFilter(PdsFilter filter, IPdsFilterValuesSorted pdsFilterValues)
    {
        using ActiveGameObject i = new(_filterTemplate.gameObject);

        PDSFilterViewSetItem t = Instantiate(_filterTemplate, ContentRoot, false);
        t.Init(filter, pdsFilterValues);

        return t;
    }

    /// <summary>
    /// Only destroys the row's GameObject; rows are not tracked here, so whoever called AddFilter
    /// keeps any reference it needs.
    /// </summary>
    public void RemoveFilter(IPDSFilterViewSetItem filter)
    {
        Destroy(filter.gameObject);
    }
}
