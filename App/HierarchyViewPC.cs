/*
 * Mirrors the injected scene hierarchy's node tree into a flat list shown by a recycling list
 * view. It rebuilds the whole list when the hierarchy's collection changes, and splices it when
 * one parent node is operated on. Controls forward search text, opacity and collapse-all presses
 * to the hierarchy, while handlers are registered in Awake and removed in OnDestroy. Every change
 * goes through DelayedRefresh, which queues Refresh while active or defers it to the next OnEnable
 * while hidden. A focus request sets a flag so the next Refresh scrolls to the last selected row.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public class HierarchyViewPC : MonoBehaviour
{
    [Inject]
    public readonly ISceneHierarchyPC SceneHierarchyPC;

    /// <summary>
    /// Static scratch sets shared by all instances and cleared before each use; collecting into
    /// sets drops duplicate nodes.
    /// </summary>
    private static readonly HashSet<HierarchyNode> TempItemSet = new HashSet<HierarchyNode>();
    private static readonly HashSet<HierarchyNode> TempNodeSet = new HashSet<HierarchyNode>();

    /// <summary>
    /// Flat row order behind the list view; UpdateItem indexes into it, so RowCount must match its
    /// Count.
    /// </summary>
    private readonly List<HierarchyNode> Items = new List<HierarchyNode>();
    private bool _focusOnRefresh;
    /// <summary>
    /// Starts true so the first OnEnable triggers a refresh.
    /// </summary>
    private bool _refreshOnShow = true;

    [field: SerializeField]
    public RecyclingListView ListView { get; private set; }

    [field: SerializeField]
    public TMP_InputField SearchInput { get; private set; }

    [field: SerializeField]
    public Slider OpacitySlider { get; private set; }

    [field: SerializeField]
    public Button CollapseAllButton { get; private set; }

    public bool IsOpen => gameObject.activeSelf;

    protected virtual void Awake()
    {
        // Initializes the hierarchy list
        ListView.ItemCallback = UpdateItem;
        // Hides the template row so it is not shown as a row itself.
        ListView.ChildPrefab.gameObject.SetActive(false);

        SearchInput.onValueChanged.AddListener(isOn =>
        {
            SceneHierarchyPC.OnSearchChanged(isOn);
        });
        OpacitySlider.Bind(SceneHierarchyPC.Opacity);

        CollapseAllButton.onClick.AddListener(() =>
        {
            SceneHierarchyPC.OnCollapseAllPressed();
        });

        SceneHierarchyPC.Items.OnCollectionModified += OnItemsModified;
        SceneHierarchyPC.OperateOnItem += OperateOnItem;
        SceneHierarchyPC.FocusLastSelectedNode += FocusLastSelectedNode;
        SceneHierarchyPC.IsOpen.Value = true;
    }

    protected virtual void OnDestroy()
    {
        SceneHierarchyPC.Items.OnCollectionModified -= OnItemsModified;
        SceneHierarchyPC.OperateOnItem -= OperateOnItem;
        SceneHierarchyPC.FocusLastSelectedNode -= FocusLastSelectedNode;
        SceneHierarchyPC.IsOpen.Value = false;
        // Clears any active search on the hierarchy once this view is gone.
        SceneHierarchyPC.OnSearchChanged(string.Empty);
    }

    protected virtual void OnEnable()
    {
        SceneHierarchyPC.OnShow();

        if (_refreshOnShow == false)
            return;

        _refreshOnShow = false;
        DelayedRefresh();
    }

    private void UpdateItem(RecyclingListViewItem item, int index)
    {
        var listItem = item as HierarchyViewItemPC;
        var node = Items[index];
        listItem.Initialize(node);
    }

    private void OnItemsModified()
    {
        TempNodeSet.Clear();
        foreach (var node in SceneHierarchyPC.Items)
        {
            node.CollectWithOperation(TempNodeSet, HierarchyNodeOperation.None);
        }

        Items.Clear();
        Items.AddRange(TempNodeSet);
        DelayedRefresh();
    }

    private void OperateOnItem(HierarchyParentNode node, HierarchyNodeOperation operation)
    {
        // Captured before removal so the node's new subtree goes back where the node was; -1
        // appends it at the end.
        var index = Items.IndexOf(node);
        TempNodeSet.Clear();
        node.CollectWithOperation(TempNodeSet, operation);
        TempItemSet.Clear();
        // Removes the rows the operation reports for this node, then re-adds the node's current
        // subtree below.
        TempItemSet.UnionWith(Items);
        TempItemSet.ExceptWith(TempNodeSet);
        Items.Clear();
        Items.AddRange(TempItemSet);

        TempNodeSet.Clear();
        node.CollectWithOperation(TempNodeSet, HierarchyNodeOperation.None);

        if (index >= 0)
        {
            Items.InsertRange(index, TempNodeSet);
        }
        else
        {
            Items.AddRange(TempNodeSet);
        }

        DelayedRefresh();
    }

    private void DelayedRefresh()
    {
        // Unity's null check, which is true after destruction, so late events do nothing.
        if (this == null)
            return;

        if (gameObject.activeInHierarchy)
        {
            DelayCall.AddUnique(Refresh);
        }
        else
        {
            _refreshOnShow = true;
        }
    }

    private void Refresh()
    {
        if (ListView == null)
            return;

        ListView.RowCount = Items.Count;
        ListView.Refresh(0, Items.Count);

        if (_focusOnRefresh == false)
            return;

        _focusOnRefresh = false;
        // When several nodes are selected, the lowest row wins.
        var index = Items.FindLastIndex(node => node.IsSelected);
        if (index >= 0)
        {
            ListView.ScrollToRow(index);
        }
    }

    private void FocusLastSelectedNode()
    {
        _focusOnRefresh = true;
        DelayedRefresh();
    }
}
