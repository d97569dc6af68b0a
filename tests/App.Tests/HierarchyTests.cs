/*
 * Builds the hierarchy bindings in a bare Zenject container and drives the tree view with models
 * implemented through DispatchProxy. Scene binds the controllers, selection and preferences and
 * registers the container with ContainerInjector; Load hands each model straight to the completion
 * callback. Tower gives a model whose renderers map onto BIM entity ids, and Row wires a view
 * row's drag handler and drop zones by reflection. One test checks roots, BIM children, the search
 * and a drag reorder that survives a second Scene with the same project guid. The other checks how
 * visibility toggles spread through a subtree and onto the model's instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Tests;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Zenject;

/// <summary>The tree view's controller builds nodes from project objects, filters and reorders them.</summary>
public class HierarchyTests
{
    /// <summary>
    /// Implements IProjectObject through DispatchProxy; the getters named in the switch return
    /// these fields, and every other call returns null.
    /// </summary>
    public class Model : DispatchProxy
    {
        public ProjectObjectData Data;
        public IBimPropertiesHandler Bim;
        public IModelLinker Linker;
        public Renderer[] Renderers;
        int _nodeIds;
        protected override object Invoke(MethodInfo method, object[] args)
        {
            // DispatchProxy copies by-ref arguments back to the caller, so each id request gets
            // the next value of -1, -2, -3 and so on.
            if (method.Name == nameof(IProjectObject.GenerateHierarchyNodeId)) args[1] = --_nodeIds;
            return method.Name switch
            {
                "get_Data" => Data, "get_BimPropertiesHandler" => Bim, "get_ModelLinker" => Linker, "get_Renderers" => Renderers, _ => null
            };
        }

        /// <summary>
        /// One MeshRenderer is made per entity id, in order, so duplicate ids give separate
        /// renderers. The linker is created over the returned proxy, not the DispatchProxy object
        /// itself.
        /// </summary>
        public static IProjectObject Create(string file, params string[] entityIds)
        {
            var model = Create<IProjectObject, Model>();
            var self = (Model)(object)model;
            self.Data = new ProjectObjectData(file) { GUID = Guid.NewGuid().ToString() };
            // For Tower's ids "0", "1", "1", "2", renderers 0 to 3 become instances 0 to 3, and
            // the slab's entity 1 owns instances 1 and 2.
            self.Renderers = entityIds.Select(id => (Renderer)new GameObject(id).AddComponent<MeshRenderer>()).ToArray();
            self.Linker = new PrefabModelLinker(model);
            self.Linker.Setup();
            return model;
        }
    }

    /// <summary>Downloads nothing: the test hands each load its finished model.</summary>
    public class Loader : DispatchProxy
    {
        /// <summary>
        /// Every call returns null, so loads never finish by themselves; Scene.Load completes them
        /// instead.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) => null;
    }

    public class Project : DispatchProxy
    {
        public string Guid;
        /// <summary>
        /// Only ProjectDataGuid has an answer. It is the key under which the hierarchy order is
        /// kept, so two Scenes given the same guid share that order.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args) => method.Name == "get_ProjectDataGuid" ? Guid : null;
    }

    /// <summary>The project scene's hierarchy bindings (ProjectSceneInstallerPC.BindHierarchy and the services it takes).</summary>
    internal sealed class Scene : IDisposable
    {
        public readonly DiContainer Container = new DiContainer();
        public readonly ProjectObjectController Objects;
        public readonly HierarchyControllerPC Hierarchy;
        public readonly SceneHierarchyPC View;

        /// <summary>
        /// The manager and the object controller take null for every dependency the tests don't
        /// exercise. The controller, manager and project are bound as instances, and the rest are
        /// bound AsSingle so every resolve shares one object.
        /// </summary>
        public Scene(string projectGuid)
        {
            var manager = new ProjectObjectManager(null);
            Objects = new ProjectObjectController(null, null, null, DispatchProxy.Create<IProjectObjectLoader, Loader>(), manager, null);
            var project = DispatchProxy.Create<IProjectController, Project>();
            ((Project)(object)project).Guid = projectGuid;
            Container.Bind<IProjectController>().FromInstance(project);
            Container.BindInterfacesAndSelfTo<ProjectObjectController>().FromInstance(Objects);
            Container.BindInterfacesAndSelfTo<ProjectObjectManager>().FromInstance(manager);
            Container.Bind<ICoroutineRunner>().FromInstance(new GameObject("coroutines").AddComponent<CoroutineRunner>());
            Container.BindInterfacesAndSelfTo<ModifierKeysInput>().AsSingle();
            Container.BindInterfacesAndSelfTo<BackgroundTaskRunner>().AsSingle();
            Container.BindInterfacesAndSelfTo<Selection>().AsSingle();
            Container.BindInterfacesAndSelfTo<ProjectObjectDataSelection>().AsSingle();
            Container.BindInterfacesAndSelfTo<ProjectObjectSelection>().AsSingle();
            Container.BindInterfacesAndSelfTo<SubSelection>().AsSingle();
            Container.BindInterfacesAndSelfTo<KeyboardSelectionTypeController>().AsSingle();
            Container.BindInterfacesAndSelfTo<TerrainCutting>().AsSingle();
            Container.BindInterfacesAndSelfTo<ModelVisibilityController>().AsSingle();
            Container.BindInterfacesAndSelfTo<HierarchyViewItemEvents>().AsSingle();
            Container.BindInterfacesAndSelfTo<HierarchyControllerPC>().AsSingle();
            Container.BindInterfacesAndSelfTo<HierarchyPreferences>().AsSingle();
            Container.BindInterfacesAndSelfTo<CustomHierarchyController>().AsSingle();
            Container.BindInterfacesAndSelfTo<SceneHierarchyPC>().AsSingle();
            // Hierarchy and View are resolved here so their construction and subscriptions happen
            // before any model loads.
            Hierarchy = Get<HierarchyControllerPC>();
            View = Get<SceneHierarchyPC>();
            ContainerInjector.AddContainer(Container);
        }

        /// <summary>
        /// Resolves from this container alone; with AsSingle bindings, repeated calls return the
        /// same instance.
        /// </summary>
        public T Get<T>() => (T)Container.Resolve(typeof(T));

        /// <summary>
        /// The loader never completes, so OnLoadComplete is called by hand with the model itself
        /// and true right after the load request.
        /// </summary>
        public void Load(IProjectObject model)
        {
            Objects.LoadProjectObject(model.Data, Objects.OnLoadComplete);
            Objects.OnLoadComplete(model, model.Data, true);
        }

        public void Dispose()
        {
            // The container leaves ContainerInjector first, then the hierarchy and the selections
            // are disposed.
            ContainerInjector.RemoveContainer(Container);
            Hierarchy.Dispose();
            Get<SubSelection>().Dispose();
            Get<Selection>().Dispose();
        }
    }

    /// <summary>
    /// Private fields of a base class are not returned by GetField on a derived type, so the loop
    /// walks up the base types. If no type declares the name, it does nothing.
    /// </summary>
    static void SetField(object target, string name, object value)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            if (field != null) { field.SetValue(target, value); return; }
        }
    }

    /// <summary>A hierarchy row as its prefab makes it: the drag handler and both drop zones point at the row.</summary>
    static HierarchyViewItemPC Row(HierarchyNode node)
    {
        var row = new GameObject(node.name).AddComponent<HierarchyViewItemPC>();
        row.Initialize(node);
        // Each drop zone and the drag handler must point back at the row; without _item, a drop
        // would not know which node it targets.
        SetField(row.gameObject.AddComponent<HierarchyViewItemReorderDragHandlerPC>(), "_item", row);
        SetField(row.UpperDropzone, "_item", row);
        // Only the upper zone is marked as the top one, so dropping there places the dragged node
        // before the row's node.
        SetField(row.UpperDropzone, "_isTopDropZone", true);
        SetField(row.LowerDropzone, "_item", row);
        return row;
    }

    /// <summary>The test model as a loaded BIM: the storey (3) holds the wall (0) and the slab (1, two instances); the rebar (2) is outside the tree.</summary>
    static (IProjectObject, TrimBimModel) Tower()
    {
        // Initialises the headless player before any GameObject is created.
        HeadlessPlayer.Init();
        // The model's attributes as TrimBimModel keeps them once its file is read.
        var trimBim = new GameObject("tower").AddComponent<TrimBimModel>();
        // AttributeStorage is set through reflection with storage read from the built test model,
        // so no file is loaded.
        typeof(TrimBimModel).GetProperty(nameof(TrimBimModel.AttributeStorage))
            .SetValue(trimBim, new TrimBimAttributeViewer.AttributeStorageTrimBim(TrimBimTestModel.Read(TrimBimTestModel.Build())));
        var tower = Model.Create("Tower.trb", "0", "1", "1", "2");
        ((Model)(object)tower).Bim = new TrimBimPropertiesHandler(trimBim);
        return (tower, trimBim);
    }

    /// <summary>
    /// Names of the top-level items, in the order the view lists them.
    /// </summary>
    static string[] Names(SceneHierarchyPC view) => view.Items.Select(root => root.name).ToArray();

    [Fact]
    public void ProjectObjectsBecomeRootsWithTheirBimTreeTheSearchFiltersRootsAndADragReordersAndIsKept()
    {
        // The same project guid is passed to both Scenes so the second one finds the order stored
        // by the first.
        var projectGuid = Guid.NewGuid().ToString();
        var (tower, trimBim) = Tower();
        var crane = Model.Create("Crane.fbx", "0");
        var hut = Model.Create("Site hut.fbx", "0");
        using (var scene = new Scene(projectGuid))
        {
            scene.Load(tower);
            scene.Load(crane);
            scene.Load(hut);
            // The tower loaded first, so it is the first root; its BIM children are read only
            // after it stops loading.
            var towerRoot = scene.View.Items.First();
            Assert.True(HeadlessPlayer.RunUntil(() => !towerRoot.isObjectLoading, 500, 10));
            Assert.Equal(new[] { "Tower.trb", "Crane.fbx", "Site hut.fbx" }, Names(scene.View));
            // The storey holds the wall (named by its product) and the slab.
            var storey = Assert.IsType<HierarchyParentNode>(Assert.Single(towerRoot.Children));
            Assert.Equal(3, storey.entityId);
            // The wall takes its product's name, while the slab has none and keeps a null name.
            Assert.Equal(new[] { (0, "Wall 1"), (1, null) }, storey.Children.Select(n => (n.entityId, n.name)));

            // Each space-separated word must appear in a root's name, and the doubled space does
            // not block a match. Site hut.fbx holds fbx but no C and Tower.trb holds neither, so
            // only Crane.fbx stays.
            scene.View.OnSearchChanged("fbx  C");
            Assert.Equal(new[] { "Crane.fbx" }, Names(scene.View));
            scene.View.OnSearchChanged("");

            // Dragging the hut (unselected) selects it; dropping it on the tower's upper half puts it first.
            var rows = scene.View.Items.Select(Row).ToArray();
            // Begins dragging the hut row, third in the list, and drops it on the tower row's
            // upper zone; null event data is passed because these handlers work from their _item
            // field.
            rows[2].GetComponent<HierarchyViewItemReorderDragHandlerPC>().OnBeginDrag(null);
            rows[0].UpperDropzone.OnDrop(null);
            Assert.Equal(new[] { hut }, scene.Get<ISelection>().Cast<IProjectObject>());
            Assert.Equal(new[] { "Site hut.fbx", "Tower.trb", "Crane.fbx" }, Names(scene.View));
            // The rows were built outside the view, so they are destroyed here.
            foreach (var row in rows) UnityEngine.Object.DestroyImmediate(row.gameObject);
        }

        // The next time the project opens, the dragged order is restored as the objects load.
        using (var scene = new Scene(projectGuid))
        {
            // The load order differs from the first Scene, yet the stored order from the drag
            // still decides the roots.
            scene.Load(crane);
            scene.Load(tower);
            scene.Load(hut);
            Assert.Equal(new[] { "Site hut.fbx", "Tower.trb", "Crane.fbx" }, Names(scene.View));
            var order = scene.Get<IHierarchyPreferences>().HierarchyOrder;
            // The project's entry is removed and the same dictionary is written back through
            // ForceSetValue so the removal is stored.
            order.Value.Remove(projectGuid);
            order.ForceSetValue(order.Value);
        }
        // The TrimBimModel is destroyed only after both Scenes are done with the tower.
        UnityEngine.Object.DestroyImmediate(trimBim.gameObject);
    }

    [Fact]
    public void HidingASubtreeHidesItsInstancesAndMarksItsAncestorsAndTheRootsToggleShowsOrHidesTheWholeModel()
    {
        var (tower, trimBim) = Tower();
        // The linker's visibility mask lists the instances that are on, using the renderer indices
        // from Model.Create.
        var linker = tower.ModelLinker;
        using var scene = new Scene(Guid.NewGuid().ToString());
        scene.Load(tower);
        var root = scene.View.Items.Single();
        Assert.True(HeadlessPlayer.RunUntil(() => !root.isObjectLoading, 500, 10));
        var storey = (HierarchyParentNode)root.Children[0];
        var (wall, slab) = (storey.Children[0], storey.Children[1]);
        var events = scene.Get<IHierarchyViewItemEvents>();
        (bool, bool, bool, bool) Hidden() => (root.isObjectHidden, storey.isObjectHidden, wall.isObjectHidden, slab.isObjectHidden);

        // The row's toggle reports the node as it was: a shown slab is hidden, its instances with it.
        events.VisbilityClicked(slab);
        // Hiding the slab turns off its instances 1 and 2, leaving the wall's 0 and the rebar's 3
        // on.
        Assert.Equal(new[] { 0, 3 }, linker.VisibilityMaskSet.GetOnInstances());
        // The storey and the root are marked hidden as ancestors of the hidden slab, while the
        // wall stays shown.
        Assert.Equal((true, true, false, true), Hidden());
        // A partly hidden root shows the whole model again.
        events.VisbilityClicked(root);
        Assert.Equal(new[] { 0, 1, 2, 3 }, linker.VisibilityMaskSet.GetOnInstances());
        Assert.Equal((false, false, false, false), Hidden());

        // The storey's subtree goes together and leaves the rebar outside the tree shown.
        events.VisbilityClicked(storey);
        // The storey covers the wall and the slab, so only instance 3 of the rebar, which is
        // outside the tree, stays on.
        Assert.Equal(new[] { 3 }, linker.VisibilityMaskSet.GetOnInstances());
        Assert.Equal((true, true, true, true), Hidden());
        events.VisbilityClicked(storey);
        Assert.Equal(new[] { 0, 1, 2, 3 }, linker.VisibilityMaskSet.GetOnInstances());

        // A shown root hides the whole model.
        events.VisbilityClicked(root);
        // With the root shown, its toggle turns every instance off.
        Assert.Empty(linker.VisibilityMaskSet.GetOnInstances());
        Assert.Equal((true, true, true, true), Hidden());
        UnityEngine.Object.DestroyImmediate(trimBim.gameObject);
    }
}
