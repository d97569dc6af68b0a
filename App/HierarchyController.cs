/*
 * Keeps a tree of hierarchy nodes, one root per loaded project object, in step with a scene
 * hierarchy view and with each object's instance visibility. Load events from the project object
 * controller add a root and then fill it either at once or on a background task. Search, expand
 * and visibility events from the view drive filtering, expand or collapse operations and show or
 * hide calls on the object's model linker. OrderedRoots is the shared state every handler reads or
 * changes, and ApplyFilters pushes the filtered roots into the view's item collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Object = UnityEngine.Object;

public abstract class HierarchyController : IDisposable
{
    public readonly IProjectObjectController ProjectObjectController;
    public readonly IHierarchyViewItemEvents HierarchyViewItemEvents;
    public readonly ISceneHierarchy SceneHierarchy;
    public readonly IModifierKeys ModifierKeys;

    public WordFilter Search { get; private set; }


    /// <summary>
    /// One root per loaded project object, in load order; roots are matched back to their object by
    /// reference, not by name.
    /// </summary>
    protected readonly List<HierarchyParentNode> OrderedRoots = new List<HierarchyParentNode>();

    public HierarchyController(
        IProjectObjectController projectObjectController,
        IHierarchyViewItemEvents hierarchyViewItemEvents,
        ISceneHierarchy sceneHierarchy,
        IModifierKeys modifierKeys
    )
    {
        ProjectObjectController = projectObjectController;
        HierarchyViewItemEvents = hierarchyViewItemEvents;
        SceneHierarchy = sceneHierarchy;
        ModifierKeys = modifierKeys;

        // Each subscription here has a matching unsubscribe in Dispose; adding one without the
        // other keeps the controller attached to these sources after disposal.
        SceneHierarchy.OnSearchChanged += OnSearchChanged;
        SceneHierarchy.OnAllParentNodesToggled += OnAllParentNodesToggled;
        HierarchyViewItemEvents.OnExpansionClicked += OnNodeExpandToggled;

        ProjectObjectController.OnProjectObjectLoading += OnProjectObjectLoading;
        ProjectObjectController.OnProjectObjectLoaded += OnProjectObjectLoaded;
    }

    public virtual void Dispose()
    {
        SceneHierarchy.OnSearchChanged -= OnSearchChanged;
        SceneHierarchy.OnAllParentNodesToggled -= OnAllParentNodesToggled;
        HierarchyViewItemEvents.OnExpansionClicked -= OnNodeExpandToggled;

        ProjectObjectController.OnProjectObjectLoading -= OnProjectObjectLoading;
        ProjectObjectController.OnProjectObjectLoaded -= OnProjectObjectLoaded;
    }

    private void OnSearchChanged(string value)
    {
        // The string is converted to a WordFilter by assignment, and the view's roots are
        // refiltered at once.
        Search = value;
        ApplyFilters();
    }

    protected virtual void OnAllParentNodesToggled(bool isOn)
    {
        // Only roots are visited; each gets the new flag and then goes through the same visibility
        // path as a single toggled node.
        foreach (var node in OrderedRoots)
        {
            node.isObjectHidden = !isOn;
            OnVisibilityToggled(node);
        }
    }

    private void OnNodeExpandToggled(HierarchyParentNode node)
    {
        // In this context the Alt key means recurse into subnodes.
        var operation =
            node.areChildNodesExpanded ? HierarchyNodeOperation.Collapse : HierarchyNodeOperation.Expand;
        if (ModifierKeys.Alt)
        {
            operation |= HierarchyNodeOperation.Recursively;
        }
        SceneHierarchy.OperateOnItem(node, operation);
    }


    /// <summary>
    /// Maps a node's hidden flag onto the model linker. Roots and childless resources switch the
    /// whole object through Hide or UnHide. Any other node gathers its own entity id and every
    /// descendant's id, and converts them to instance ids. Starting from the instances currently
    /// on, those ids are removed when the flag is clear and added when it is set. The whole
    /// resulting list then goes to SetInstancesShown.
    /// </summary>
    protected void OnVisibilityToggled(HierarchyNode node)
    {
        var visible = !node.isObjectHidden;
        var projectObject = node.ProjectObject;

        var parentNode = node as HierarchyParentNode;
        if (parentNode != null && (parentNode.IsRoot || parentNode.isChildlessResource))
        {
            if (visible)
            {
                projectObject.ModelLinker.Hide();
            }
            else
            {
                projectObject.ModelLinker.UnHide();
            }
            return;
        }

        var entities = new HashSet<int> { node.entityId };
        if (parentNode != null)
        {
            CollectEntities(parentNode, entities);
        }
        // Pooled list: it is released as soon as its ids have been merged into the set, so it must
        // not be kept.
        var instances = ObjectPool.AcquireList<int>();
        projectObject.ModelLinker.EntityIdsToInstanceIds(entities, instances);

        var instancesToMaintain = new HashSet<int>(projectObject.ModelLinker.VisibilityMaskSet.GetOnInstances());
        if (visible)
        {
            instancesToMaintain.ExceptWith(instances);
        }
        else
        {
            instancesToMaintain.UnionWith(instances);
        }
        ObjectPool.Release(instances);

        projectObject.ModelLinker.SetInstancesShown(instancesToMaintain.ToList());
    }

    /// <summary>
    /// Rebuilds the hidden flags of one object's tree after its visibility changed elsewhere. Roots
    /// still marked loading are skipped, since their children may not exist yet.
    /// </summary>
    protected void OnVisibilityChanged(IProjectObject projectObject)
    {
        var rootIndex = OrderedRoots.FindIndex(root => ReferenceEquals(root.ProjectObject, projectObject) && !root.isObjectLoading);
        if (rootIndex < 0)
        {
            return;
        }

        var rootNode = OrderedRoots[rootIndex];

        var visibleInstances = projectObject.ModelLinker.VisibilityMaskSet.GetOnInstances().ToSet();
        // These shortcuts let the walk set flags without per-entity lookups. For example, 0
        // visible instances gives allHidden, and a count equal to InstanceCount gives allShown.
        var allHidden = visibleInstances.Count == 0;
        var allShown = visibleInstances.Count == projectObject.ModelLinker.InstanceCount;
        var instances = ObjectPool.AcquireList<int>();
        GetChildrenHidden(rootNode, projectObject, visibleInstances, allHidden, allShown, instances);
        ObjectPool.Release(instances);

        SceneHierarchy.Items.InvokeCollectionModified();
    }

    /// <summary>
    /// Post-order walk: children are settled first, so a parent with no instances of its own can
    /// take its flag from them. It returns the node's resulting flag. Without a shortcut, a node
    /// that has instances is judged only by whether its first instance is in the visible set. A
    /// leaf with no instances is marked not hidden. The shared instances list is cleared before
    /// each lookup and reused across the whole walk.
    /// </summary>
    private static bool GetChildrenHidden(
        HierarchyNode node,
        IProjectObject projectObject,
        HashSet<int> visibleInstances,
        bool allHidden,
        bool allShown,
        List<int> instances
    )
    {
        var allChildrenHidden = true;
        var parentNode = node as HierarchyParentNode;
        if (parentNode != null)
        {
            foreach (var child in parentNode.Children)
            {
                // Stays true only while every child has returned false; a single child returning
                // true turns it false.
                allChildrenHidden &= !GetChildrenHidden(child, projectObject, visibleInstances, allHidden, allShown, instances);
            }
        }

        if (allHidden)
        {
            node.isObjectHidden = true;
        }
        else if (allShown)
        {
            node.isObjectHidden = false;
        }
        else
        {
            instances.Clear();
            if (projectObject.ModelLinker.TryConvertEntityIdToInstanceIds(node.entityId, instances))
            {
                node.isObjectHidden = !visibleInstances.Contains(instances[0]);
            }
            else if (parentNode != null)
            {
                node.isObjectHidden = !allChildrenHidden;
            }
            else
            {
                node.isObjectHidden = false;
            }
        }

        return node.isObjectHidden;
    }

    /// <summary>
    /// Adds every descendant's entity id, depth first; the HashSet absorbs duplicates.
    /// </summary>
    private void CollectEntities(HierarchyParentNode node, HashSet<int> entityIdSet)
    {
        foreach (var child in node.Children)
        {
            entityIdSet.Add(child.entityId);
            if (child is HierarchyParentNode parentNode)
            {
                CollectEntities(parentNode, entityIdSet);
            }
        }
        return;
    }

    /// <summary>
    /// Before project data is loaded, generate placeholder hierarchy nodes.
    /// </summary>
    protected virtual void OnProjectObjectLoading(ProjectObjectData data)
    {
    }

    /// <summary>
    /// After project data is loaded (after full model data payload download), generate hierarchy objects.
    /// If project data is BIM, additional generation is done.
    /// </summary>
    protected virtual void OnProjectObjectLoaded(IProjectObject projectObject)
    {
        // The root starts collapsed with entityId int.MaxValue. It is marked loading, so the
        // visibility refresh ignores it until SetProjectObjectLoaded clears the flag.
        var root = new HierarchyParentNode(projectObject.Data)
        {
            entityId = int.MaxValue,
            name = projectObject.Data.ModelFileName.Full,
            areChildNodesExpanded = false,
            isObjectLoading = true
        };
        OrderedRoots.Add(root);

        // Objects with a BIM properties handler get their tree generated in the background; others
        // are marked loaded straight away with no generation step.
        if (projectObject.BimPropertiesHandler != null) // E.g. BIM lorsania data
        {
            GenerateBim(projectObject);
        }
        else
        {
            GenerateNonBim(projectObject);
        }

        // Runs before any background generation finishes, so a BIM root shows in the view while it
        // is still marked loading.
        ApplyFilters();
    }

    protected void ApplyFilters()
    {
        SceneHierarchy.Items.SetContents(GetFilteredRoots(), true);
    }

    /// <summary>
    /// Returns all roots except those whose name an active search rejects; with no roots the result
    /// is empty.
    /// </summary>
    protected virtual HashSet<HierarchyParentNode> GetFilteredRoots()
    {
        var hierarchyViewItems = new HashSet<HierarchyParentNode>();

        if (OrderedRoots.Count > 0)
        {
            hierarchyViewItems.UnionWith(OrderedRoots);

            if (Search.IsActive)
            {
                hierarchyViewItems.RemoveWhere(item => !Search.Allows(item.name, true));
            }
        }

        return hierarchyViewItems;
    }

    protected void GenerateNonBim(IProjectObject projectObject)
    {
        var data = projectObject.Data;

        // Finds the root whose data is the same reference as this object's data; if none matches,
        // nothing happens.
        var rootIndex = OrderedRoots.FindIndex(root => ReferenceEquals(root.ProjectObjectData, data));
        if (rootIndex >= 0)
        {
            var rootItem = OrderedRoots[rootIndex];
            SetProjectObjectLoaded(projectObject, rootItem);
        }
    }

    protected void GenerateBim(IProjectObject projectObject)
    {
        var data = projectObject.Data;

        var rootIndex = OrderedRoots.FindIndex(root => ReferenceEquals(root.ProjectObjectData, data));
        if (rootIndex >= 0)
        {
            var rootItem = OrderedRoots[rootIndex];
            GenerateHierarchyInBackground(projectObject, rootItem);
        }
    }

    private void SetProjectObjectLoaded(IProjectObject projectObject, HierarchyParentNode rootItem)
    {
        rootItem.ProjectObject = projectObject;
        rootItem.isObjectLoading = false;
        SceneHierarchy.Items.InvokeCollectionModified();
    }

    /// <summary>
    /// The object reference is set before the background work, so the root is tied to its object
    /// during generation. GenerateDefaultHierarchy runs on a thread-pool thread; after the await,
    /// the loading flag is cleared and the view is notified.
    /// </summary>
    private async void GenerateHierarchyInBackground(IProjectObject projectObject, HierarchyParentNode rootItem)
    {
        rootItem.isChildlessResource = false;
        rootItem.ProjectObject = projectObject;

        await Task.Run(() =>
        {
            projectObject.BimPropertiesHandler.GenerateDefaultHierarchy(rootItem);
        });

        SetProjectObjectLoaded(projectObject, rootItem);
    }
}
