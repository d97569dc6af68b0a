/*
 * Fills an inspector from a target list. SetTargets drops null targets and schedules a refresh,
 * which waits until the view is enabled and then runs as a coroutine. The coroutine disposes the
 * previous data and hides pooled panels. It then shows, one per frame, a panel and item view for
 * each provided data item, followed by a panel for each ObjectInspectorPanel that accepts the
 * targets, and finally releases unused pooled views. Each panel's expanded state is looked up in
 * local prefs by its name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Deets;
using UnityEngine;
using WinDocky;
using Zenject;

public class InspectorView : MonoBehaviour, IInspectorView, IComponent, IHasTransform, IDeferCallsUntilEnabled, IItemViewManager
{
    [field: SerializeField]
    public RectTransform ContentRoot { get; private set; }

    [field: SerializeField]
    public FieldViewList FieldViewList { get; private set; }

    [field: SerializeField]
    public ItemView ItemViewTemplate { get; private set; }

    [field: SerializeField]
    public InspectorViewHeader Header { get; private set; }

    [field: Header("Tab")]
    [field: SerializeField]
    public TabContent TabContent { get; private set; }

    [field: Header("Automatically Gathered")]
    [field: SerializeField]
    public InspectorViewPanel PanelTemplate { get; private set; }

    [field: SerializeField]
    public ObjectInspectorPanel[] ObjectInspectors { get; private set; }

    public OnceOffAction CallWhenEnabled { get; } = new OnceOffAction();

    private InspectorData _data;
    private readonly ActivePrefabPool<InspectorViewPanel> Panels = new ActivePrefabPool<InspectorViewPanel>();
    private readonly ActivePrefabPool<ItemView> ItemViews = new ActivePrefabPool<ItemView>();
    private readonly List<object> Targets = new List<object>();
    private readonly Dictionary<ObjectInspectorPanel, int> _inspectorPanelIndices = new Dictionary<ObjectInspectorPanel, int>();

    [Inject(Optional = true, Source = InjectSources.Local)]
    public readonly InspectorDataProviders InspectorDataProviders;

    private Coroutine _refreshCoroutine;

    /// <summary>
    /// Editor-time gathering: the panel template is found only if unset, while the object
    /// inspectors are re-collected on every validation.
    /// </summary>
    protected virtual void OnValidate()
    {
        if (PanelTemplate == null)
        {
            PanelTemplate = GetComponentInChildren<InspectorViewPanel>(true);
        }

        ObjectInspectors = GetComponentsInChildren<ObjectInspectorPanel>(true);
    }

    protected virtual void Awake()
    {
        var parent = PanelTemplate.transform.parent;
        if (parent != null)
        {
            // Hides the template's parent so the templates never appear themselves; the pools
            // clone from them.
            parent.gameObject.SetActive(false);
        }

        Panels.Prefab = PanelTemplate;
        ItemViews.Prefab = ItemViewTemplate;

        // A change to the units preference refreshes the inspector; the handler is removed in
        // OnDestroy.
        LocalisationPrefs.Units.OnValueChanged += RefreshDelayed;
    }

    protected virtual void OnEnable()
    {
        CallWhenEnabled.InvokeAndClear();
    }

    protected virtual void OnDestroy()
    {
        LocalisationPrefs.Units.OnValueChanged -= RefreshDelayed;
    }

    public void SetTargets(List<object> targets)
    {
        // Nulls are removed from the caller's own list, walking backwards so RemoveAt does not
        // skip the element that shifts into the freed slot.
        for (var i = targets.Count - 1; i >= 0; i--)
        {
            if (targets[i] == null)
            {
                targets.RemoveAt(i);
            }
        }

        if (Header != null)
        {
            Header.SetTargets(targets);
        }

        Targets.Clear();
        Targets.AddRange(targets);
        RefreshDelayed();
    }

    public void RefreshDelayed() => DelayCall.AddUnique(RefreshOnEnable);
    private void RefreshOnEnable() => DeferCallsUntilEnabledExtensions.CallWhenEnabled(this, Refresh);

    private void Refresh()
    {
        // Unity reports a destroyed component as equal to null, so a deferred call arriving after
        // destruction stops here.
        if (this == null) { return; }

        // Stopping a running pass keeps two refreshes from building panels at the same time.
        if (_refreshCoroutine != null)
        {
            StopCoroutine(_refreshCoroutine);
        }

        _refreshCoroutine = StartCoroutine(RefreshCoroutine());
    }

    private IEnumerator RefreshCoroutine()
    {
        // Old data is disposed before new data is requested, so its disposable items are released
        // first.
        _data?.Dispose();


        foreach (var panel in Panels.ActiveItems)
        {
            panel.Hide();
        }

        var dataIndex = 0;
        var panelIndex = 0;
        _inspectorPanelIndices.Clear();

        _data = InspectorDataProviders?.ProvideData(Targets);
        if (_data != null)
        {
            foreach (var data in _data)
            {
                Show(dataIndex++, panelIndex++, data);
                // Yielding after each panel spreads the build over frames.
                yield return null;
            }
        }

        // Data items use item views and panel slots in step, so dataIndex is the count of item
        // views used; object inspectors take the panel slots after them.
        ItemViews.ReleaseExcess(dataIndex);
        foreach (var inspector in ObjectInspectors)
        {
            if (TryShow(panelIndex, inspector))
            {
                // The slot is recorded so RefreshPanel can redraw just this inspector later.
                _inspectorPanelIndices[inspector] = panelIndex++;
                yield return null;
            }
        }

        Panels.ReleaseExcess(panelIndex);
        _refreshCoroutine = null;
    }

    private bool TryShow(int panelIndex, ObjectInspectorPanel inspector)
    {
        if (inspector.TryShow(Targets))
        {
            var panel = Panels.GetOrAcquire(panelIndex, ContentRoot);
            var name = inspector.Name;
            LocalPrefs.Bool isExpanded = LocalPrefs.Bool.Get($"{GetType().Name}.IsExpanded.{name}", defaultValue: true);
            panel.Show(name, isExpanded);
            panel.SetContent(inspector.Transform);
            inspector.gameObject.SetActive(true);
            return true;
        }
        // An inspector that declines the targets is hidden and uses no panel slot.
        inspector.Hide();
        return false;
    }

    private void Show(int itemIndex, int panelIndex, IEventfulValue item)
    {
        var itemData = (IInspectorItemData)item.Value;

        var name = itemData.PanelName;
        LocalPrefs.Bool isExpanded = LocalPrefs.Bool.Get($"{GetType().Name}.IsExpanded.{name}", defaultValue: true);

        var panel = Panels.GetOrAcquire(panelIndex, ContentRoot);
        panel.Show(name, isExpanded);

        var itemView = ItemViews.GetOrAcquire(itemIndex, panel.ContentRoot);
        panel.SetContent(itemView.Transform);
        itemView.Set(this, itemData);

        // replace the data when it's changed
        item.OnValueChanged += () =>
        {
            // Runs whenever the item's value changes; Unity reports a destroyed item view as null,
            // so this skips views destroyed since Show.
            if (itemView != null)
            {
                itemView.Set(this, (IInspectorItemData)item.Value);
            }
        };
    }

    public void RefreshPanel(ObjectInspectorPanel panel)
    {
        // Uses the panel index the inspector was given by the last refresh; an inspector without
        // one needs a full refresh to find its place.
        var index = Array.IndexOf(ObjectInspectors, panel);
        // Only panels listed in ObjectInspectors can be refreshed on their own.
        if (index < 0)
        {
            Debug.LogError($"{nameof(ObjectInspectorPanel)} '{panel.name}' not found", this);
            return;
        }

        if (!_inspectorPanelIndices.TryGetValue(panel, out var panelIndex))
        {
            RefreshDelayed();
            return;
        }

        TryShow(panelIndex, panel);
    }

    /// <summary>
    /// Recursively get the highest match for a given type against the dictionary<br/>
    /// This will try the type itself, types it implements, types it inherits from
    /// </summary>
    public static bool TryGetRecursive<T>(Dictionary<Type, T> dictionary, Type type, out T value)
    {
        var original = type;

        // The whole base-class chain is tried before any interface, so with entries for object and
        // IDisposable a disposable class resolves to the object entry.
        while (type != null)
        {
            if (dictionary.TryGetValue(type, out value))
            {
                return true;
            }

            type = type.BaseType;
        }

        foreach (var interfaceType in original.GetInterfaces())
        {
            if (dictionary.TryGetValue(interfaceType, out value))
            {
                return true;
            }
        }

        value = default;
        return false;
    }

    public bool HasPanel(string name)
    {
        foreach (var panel in Panels.ActiveItems)
        {
            if (panel.Name == name)
            {
                return true;
            }
        }

        return false;
    }

    public void UpdatePanelData(IInspectorItemData oldData, IInspectorItemData newData)
    {
        foreach (var item in ItemViews.ActiveItems)
        {
            // Matches by reference; if no visible item view shows oldData, a full refresh is
            // scheduled instead.
            if (item.ItemData == oldData)
            {
                item.Set(this, newData);
                return;
            }
        }

        RefreshDelayed();
    }
}
