/*
 * Tracks the sub-selected ids of one project object and lazily expands them into instance ids. Any
 * change to the ids marks the expansion dirty and raises the callback, and reading the expanded
 * set or list rebuilds it only when dirty.
 */
using System.Collections.Generic;
using System;

public class ObjectSubSelection
{
    public readonly IProjectObject Target;
    public readonly Action<ObjectSubSelection> OnSubSelectionChanged;

    public bool OutlineUseSelectedSubModelIDs { get; private set; }
    public IEventfulHashSet<int> SelectedIds { get; } = new EventfulHashSet<int>();

    public ObjectSubSelection(IProjectObject target, Action<ObjectSubSelection> onSubSelectionChanged)
    {
        Target = target;
        OnSubSelectionChanged = onSubSelectionChanged;
        SelectedIds.OnCollectionModified += () =>
        {
            _recursivelySelectedIdsAreDirty = true;
            OnSubSelectionChanged?.Invoke(this);
        };
        // Outlines use the selected sub-model ids only for models that have data and are not
        // combined.
        OutlineUseSelectedSubModelIDs = target.Data != null && !target.Data.IsCombinedModel();
    }

    private readonly HashSet<int> RecursivelySelectedIdSet = new();
    /// <summary>
    /// Starts clean, so both expansions stay empty until SelectedIds first changes.
    /// </summary>
    private bool _recursivelySelectedIdsAreDirty;

    public HashSet<int> RecursivelySelectedInstanceIDSet
    {
        get
        {
            RebuildRecursivelySelectedIds();
            return RecursivelySelectedIdSet;
        }
    }

    private readonly List<int> RecursivelySelectedIdList = new();

    public IReadOnlyList<int> RecursivelySelectedInstanceIDReadOnlyList
    {
        get
        {
            RebuildRecursivelySelectedIds();
            return RecursivelySelectedIdList;
        }
    }

    private void RebuildRecursivelySelectedIds()
    {
        if (!_recursivelySelectedIdsAreDirty)
        {
            return;
        }

        _recursivelySelectedIdsAreDirty = false;
        RecursivelySelectedIdSet.Clear();
        RecursivelySelectedIdList.Clear();
        
        if (Target == null)
        {
            return;
        }
        
        var entityIds = ObjectPool.AcquireSet<int>();
        foreach (var id in SelectedIds)
        {
            // Instance ids are kept as they are; other ids are resolved as hierarchy nodes whose
            // entity ids are converted below, and ids with no node are dropped.
            if (SubSelection.IsInstanceId(id))
                RecursivelySelectedIdSet.Add(id);
            else if (Target.TryGetHierarchyNode(id, out var node))
                node.GatherEntityIds(entityIds);
        }

        Target.ModelLinker.EntityIdsToInstanceIds(entityIds, RecursivelySelectedIdSet);
        ObjectPool.Release(entityIds);

        // The list keeps only the instance ids of the set, in the set's enumeration order.
        foreach (var id in RecursivelySelectedIdSet)
            if (SubSelection.IsInstanceId(id))
                RecursivelySelectedIdList.Add(id);
    }
}
