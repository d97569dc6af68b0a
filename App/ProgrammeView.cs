using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Defines the <see cref="ProgrammeView" />.
/// </summary>
public class ProgrammeView : MonoBehaviour, IProgrammeView
{
    /// <summary>
    /// Gets
    /// </summary>
    public readonly List<ProgrammeNode> Items = new List<ProgrammeNode>();

    /// <summary>
    /// Defines the TempNodeSet.
    /// </summary>
    private static readonly HashSet<ProgrammeNode> TempNodeSet = new HashSet<ProgrammeNode>();

    /// <summary>
    /// Defines the _focusRowOnRefresh.
    /// </summary>
    private int _focusRowOnRefresh = -1;

    /// <summary>
    /// Defines the _refreshOnShow.
    /// </summary>
    private bool _refreshOnShow = false;

    /// <summary>
    /// Gets
    /// </summary>
    [field: SerializeField]
    public RecyclingListView ListView { get; private set; }

    /// <summary>
    /// Defines the OnNodeExpansion.
    /// </summary>
    public event Action<ProgrammeParentNode> OnNodeExpansion = (ProgrammeParentNode _) => { };

    /// <summary>
    /// Defines the OnNodeVisibility.
    /// </summary>
    public event Action<ProgrammeNode> OnNodeVisibility = (ProgrammeNode _) => { };

    /// <summary>
    /// Defines the OnNodeSelect.
    /// </summary>
    public event Action<ProgrammeNode> OnNodeSelect = (ProgrammeNode _) => { };

    public event Action<ProgrammeNode, string> OnNodeRename = (ProgrammeNode _, string __) => { };

    /// <summary>
    /// The Awake.
    /// </summary>
    protected virtual void Awake()
    {
        // set callbacks
        ListView.ItemCallback = UpdateItem;

        // The template row is hidden so only recycled copies appear in the list.
        ListView.ChildPrefab.gameObject.SetActive(false);
    }

    /// <summary>
    /// The UpdateItem.
    /// </summary>
    /// <param name="item">The item<see cref="RecyclingListViewItem"/>.</param>
    /// <param name="index">The index<see cref="int"/>.</param>
    private void UpdateItem(RecyclingListViewItem item, int index)
    {
        // populate the item
        var node = Items[index];
        (item as ProgrammeViewItem).Initialize(node, OnExpansionClicked, OnVisibilityClicked, OnNodeSelected, OnNodeRenamed);
    }

    /// <summary>
    /// The OnExpansionClicked.
    /// </summary>
    /// <param name="parentNode">The parentNode<see cref="ProgrammeParentNode"/>.</param>
    private void OnExpansionClicked(ProgrammeParentNode parentNode)
    {
        // The view only raises events; the subscribers change the tree and call OperateOnNode.
        OnNodeExpansion(parentNode);
    }

    /// <summary>
    /// The OnVisibilityClicked.
    /// </summary>
    /// <param name="node">The node<see cref="ProgrammeNode"/>.</param>
    private void OnVisibilityClicked(ProgrammeNode node)
    {
        OnNodeVisibility(node);
    }

    /// <summary>
    /// The OnNodeSelected.
    /// </summary>
    /// <param name="node">The node<see cref="ProgrammeNode"/>.</param>
    private void OnNodeSelected(ProgrammeNode node)
    {
        OnNodeSelect(node);
    }

    private void OnNodeRenamed(ProgrammeNode node, string input)
    {
        OnNodeRename(node, input);
    }

    /// <summary>
    /// The SetRootNode.
    /// </summary>
    /// <param name="node">The node<see cref="ProgrammeParentNode"/>.</param>
    public void SetRootNode(ProgrammeParentNode node)
    {
        // The row list is rebuilt at once, but the visible list updates on the delayed refresh.
        CollectItems(node);

        DelayedRefresh();
    }

    /// <summary>
    /// The CollectItems.
    /// </summary>
    /// <param name="node">The node<see cref="ProgrammeParentNode"/>.</param>
    private void CollectItems(ProgrammeParentNode node)
    {
        // The set is static and shared by every ProgrammeView, so it is cleared before each use
        // and copied into Items straight away.
        TempNodeSet.Clear();
        node.Collect(TempNodeSet);

        Items.Clear();
        // Items are indexed by row, and the order matches the set's insertion order, parent before
        // children.
        Items.AddRange(TempNodeSet);
    }

    public void Clear()
    {
        Items.Clear();
        DelayedRefresh();
    }

    /// <summary>
    /// The OperateOnNode.
    /// </summary>
    /// <param name="rootNode">The rootNode<see cref="ProgrammeParentNode"/>.</param>
    /// <param name="node">The node<see cref="ProgrammeNode"/>.</param>
    /// <param name="operation">The operation<see cref="HierarchyNodeOperation"/>.</param>
    public void OperateOnNode(ProgrammeParentNode rootNode, ProgrammeNode node, HierarchyNodeOperation operation)
    {
        // The operation goes first so the recollected rows reflect the new expansion.
        node.ApplyOperation(operation);

        CollectItems(rootNode);

        DelayedRefreshWithFocus(node);
    }

    /// <summary>
    /// The DelayedRefreshWithFocus.
    /// </summary>
    /// <param name="node">The node<see cref="ProgrammeNode"/>.</param>
    private void DelayedRefreshWithFocus(ProgrammeNode node)
    {
        // Gives -1 when the node ended up hidden, and then no scroll happens.
        var index = Items.IndexOf(node);

        DelayedRefresh(index);
    }

    /// <summary>
    /// The OnEnable.
    /// </summary>
    protected virtual void OnEnable()
    {
        // Performs a refresh requested while the object was inactive.
        if (_refreshOnShow)
        {
            _refreshOnShow = false;
            Refresh();
        }
    }

    /// <summary>
    /// The DelayedRefresh.
    /// </summary>
    /// <param name="row">The row<see cref="int"/>.</param>
    public void DelayedRefresh(int row = -1)
    {
        // store this to be used within Refresh
        _focusRowOnRefresh = row;

        // Only the most recent row is kept, so several calls before the refresh focus the last one
        // asked for.
        if (gameObject.activeInHierarchy)
        {
            // only refresh once in case multiple calls are made
            DelayCall.AddUnique(Refresh);
        }
        else
        {
            // Delayed calls are not scheduled while inactive; the refresh is left for OnEnable.
            _refreshOnShow = true;
        }
    }

    /// <summary>
    /// The Refresh.
    /// </summary>
    private void Refresh()
    {
        if (ListView == null)
        {
            return;
        }

        // The row count is set before refreshing so the recycled list redraws exactly Items.Count
        // rows.
        ListView.RowCount = Items.Count;
        ListView.Refresh(0, Items.Count);

        if (_focusRowOnRefresh < 0) return;
        ListView.ScrollToRow(_focusRowOnRefresh);
        // The focus request is reset so later plain refreshes do not scroll again.
        _focusRowOnRefresh = -1;
    }
}
