/*
 * Defines a popup for building PDS filters out of groups of filter rows. PDSFilterView turns its
 * Clear, Apply and Add buttons into events and leaves the response to subscribers. Adding a group
 * clones the serialized set template under ContentRoot and hands it the row template. Cloned
 * groups are tracked in FilterSets so they can be destroyed one at a time or all together, and
 * destroying the popup raises OnClose.
 */
using System;
using System.Collections.Generic;
using VALVIDEX;
using VALVIDEX.Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WinDocky;

public interface IPDSFilterView : IPopup
{
    public event Action OnClear;
    public event Action OnClose;
    public event Action OnApply;
    public event Action OnAddFilterSet;
    public IPDSFilterViewSet AddFilterSet();
    public void RemoveFilterSet(IPDSFilterViewSet filterSet);
    public void Clear();
    public IPDSFilterViewSet PDSFilterViewSet { get; }
    public IPDSFilterViewSetItem PDSFilterViewSetItem { get;}
}

public class PDSFilterView : MonoBehaviour, IPDSFilterView
{
    /// <summary>
    /// Starting each event with an empty handler lets the view invoke it when no subscribers are
    /// attached.
    /// </summary>
    public event Action OnClear = () => {};
    public event Action OnClose = () => {};
    public event Action OnApply = () => {};
    public event Action OnAddFilterSet = () => {};

    public readonly HashSet<IPDSFilterViewSet> FilterSets = new();

    protected virtual void Awake()
    {
        ClearButton.onClick.AddListener(() => OnClear());
        ApplyButton.onClick.AddListener(() => OnApply());
        AddFilterSetButton.onClick.AddListener(() => OnAddFilterSet());
    }

    protected virtual void OnDestroy() => OnClose();

    /// <summary>
    /// The ActiveGameObject scope wraps the template's GameObject until the method returns,
    /// covering both the clone and Initialise.
    /// </summary>
    public IPDSFilterViewSet AddFilterSet()
    {
        using ActiveGameObject i = new(PDSFilterViewSet.gameObject);

        PDSFilterViewSet t = Instantiate(PDSFilterViewSet, ContentRoot, false);
        t.Initialise(PDSFilterViewSetItem);

        FilterSets.Add(t);

        return t;
    }

    public void RemoveFilterSet(IPDSFilterViewSet filterSet)
    {
        // Drops the set from tracking before destroying it, so a later Clear does not reach it.
        FilterSets.Remove(filterSet);
        Destroy(filterSet.gameObject);
    }

    public void Clear()
    {
        FilterSets.DestroyAllAndClear();
    }

    [field: SerializeField]
    public PopupContent PopupContent { get; private set; }

    [field: SerializeField]
    public Transform ContentRoot { get; private set; }

    [field: Header("Templates")]
    [field: SerializeField]
    public PDSFilterViewSet PDSFilterViewSet { get; private set; }

    IPDSFilterViewSet IPDSFilterView.PDSFilterViewSet => PDSFilterViewSet;

    [field: SerializeField]
    public PDSFilterViewSetItem PDSFilterViewSetItem { get; private set; }

    IPDSFilterViewSetItem IPDSFilterView.PDSFilterViewSetItem => PDSFilterViewSetItem;

    [field: Header("Buttons")]
    [field: SerializeField]
    public Button ClearButton { get; private set; }
    [field: SerializeField]
    public Button ApplyButton { get; private set; }
    [field: SerializeField]
    public Button AddFilterSetButton { get; private set; }

    GameObject IPopup.gameObject => gameObject;
}

/// <summary>
/// Binds the popup factory to the interface and its MonoBehaviour implementation; it adds no
/// members.
/// </summary>
public class PDSFilterViewFactory : PopupFactory<IPDSFilterView, PDSFilterView>
{
}
