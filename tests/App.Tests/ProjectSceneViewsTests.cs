/*
 * Tests project-scene views and controllers one at a time, without opening a project. Two
 * DispatchProxy subclasses implement the program's interfaces by method name: Model keeps an
 * object's data and its OnDestroyed handlers, and Project counts returns to the project login.
 * Views are built as game objects in the test. Their dependencies come from a DiContainer made in
 * the test, or from objects the test wires up by hand. Each test destroys what it made, and the
 * connection test also unregisters its container and quit handler in a finally block.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using Zenject;

/// <summary>Location markers, terrain cutting, the connection-error and project-menu-exit views.</summary>
public class ProjectSceneViewsTests
{
    /// <summary>
    /// Implements any interface by method name. The OnDestroyed accessors combine handlers into the
    /// public Destroyed delegate, get_Data returns Data, and every other call returns null. A test
    /// raises the event by invoking Destroyed itself. Once the last handler is removed, Destroyed
    /// is null again.
    /// </summary>
    public class Model : DispatchProxy
    {
        public ProjectObjectData Data;
        public Action<IProjectObject> Destroyed;
        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == "add_OnDestroyed") Destroyed += (Action<IProjectObject>)args[0];
            if (method.Name == "remove_OnDestroyed") Destroyed -= (Action<IProjectObject>)args[0];
            return method.Name == "get_Data" ? Data : null;
        }
    }

    /// <summary>
    /// Counts ReturnToProjectLogin calls in Returns. Methods returning Task get a completed task,
    /// so a caller that awaits one carries on.
    /// </summary>
    public class Project : DispatchProxy
    {
        public int Returns;
        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == nameof(IProjectController.ReturnToProjectLogin)) Returns++;
            return method.ReturnType == typeof(Task) ? Task.CompletedTask : null;
        }
    }

    [Fact]
    public void AMarkersViewAndLabelFollowItsNameAndPlaceAndAClickedLabelNamesIt()
    {
        using var converter = new TestCoordinateConverter();
        var marker = new LocationMarker("Gate", new VbTransform(new VbPosition(1, 2, 3), VbRotation.Default));
        var view = new GameObject("marker").AddComponent<LocationMarkerView>();
        var labels = new GameObject("labels", typeof(Canvas)).AddComponent<LocationMarkerLabelsView>();

        // The view and the label are attached before Name and Transform change, so the asserts
        // below show they follow later changes, not only the starting values.
        view.Marker = marker;
        ILocationMarker clicked = null;
        labels.AddLabel(marker, m => clicked = m);
        marker.Name = "North gate";
        marker.Transform = new VbTransform(new VbPosition(4, 5, 6), VbRotation.Default);

        Assert.Equal("North gate", view.LabelText.text);
        Assert.Equal(new Vector3(4, 5, 6), view.transform.position);
        var label = labels.MarkerToLabel[marker];
        Assert.Equal("North gate", label.Label.text);
        // Turning the label's toggle on invokes the callback given to AddLabel, which stores the
        // marker in clicked.
        label.MainToggle.isOn = true;
        Assert.Same(marker, clicked);

        labels.RemoveLabel(marker);
        // With its only label removed, the labels view is disabled.
        Assert.False(labels.enabled);
        UnityEngine.Object.DestroyImmediate(view.gameObject);
        UnityEngine.Object.DestroyImmediate(labels.gameObject);
    }

    [Fact]
    public void LoadedTerrainCuttingObjectsJoinTheSetUntilDestroyed()
    {
        using var cutting = new TerrainCutting();
        // Only the loader and the manager are real; the test uses just OnLoadComplete on this
        // controller.
        var projectObjects = new ProjectObjectController(null, null, null, new ProjectObjectLoader(), new ProjectObjectManager(null), null);
        using var controller = new TerrainCuttingController(cutting, projectObjects);
        IProjectObject Load(bool cuts)
        {
            var model = DispatchProxy.Create<IProjectObject, Model>();
            ((Model)(object)model).Data = new ProjectObjectData { GUID = Guid.NewGuid().ToString(), IsTerrainCutting = cuts };
            // The controller relays each completed load to the terrain-cutting controller. Of the
            // two loads below, only the one with IsTerrainCutting set joins the set.
            projectObjects.OnLoadComplete(model, ((Model)(object)model).Data, true);
            return model;
        }

        var cutter = Load(true);
        Load(false);
        Assert.Equal(new[] { cutter }, cutting);

        var destroyed = (Model)(object)cutter;
        // Raising OnDestroyed as the object would removes it from the set, and the controller's
        // unsubscribe leaves the delegate null.
        destroyed.Destroyed(cutter);
        Assert.Empty(cutting);
        Assert.Null(destroyed.Destroyed);
    }

    [Fact]
    public void ConnectionErrorsShowInTheirViewAndTheExitViewsButtonsLeaveTheMenu()
    {
        var project = DispatchProxy.Create<IProjectController, Project>();
        var container = new DiContainer();
        container.Bind<IProjectController>().FromInstance(project);
        // Both are bound AsSingle, so the views injected below share the same instances.
        container.BindInterfacesAndSelfTo<ConnectionError>().AsSingle();
        container.BindInterfacesAndSelfTo<ProjectMenuExitController>().AsSingle();
        ContainerInjector.AddContainer(container);
        int quits = 0;
        // Returning false from a wantsToQuit handler cancels the quit. The Exit button's quit
        // request is counted and the test player keeps running.
        Func<bool> veto = () => { quits++; return false; };
        Application.wantsToQuit += veto;
        var views = new GameObject("menu");
        try
        {
            // Components added to an inactive object don't wake until it is activated, so they are
            // injected before their own startup runs.
            views.SetActive(false);
            var errorView = views.AddComponent<ConnectionErrorView>();
            var exitView = views.AddComponent<ProjectMenuExitView>();
            container.InjectGameObject(views);
            views.SetActive(true);

            // TrySetError is static; the view shows the error text with its Retrying line, and
            // shows only the error object.
            Assert.True(ConnectionError.TrySetError("timed out"));
            Assert.Equal("Connection Error\ntimed out\nRetrying ...", errorView.Text.text);
            Assert.True(errorView.ShowOnError.activeSelf);
            Assert.False(errorView.ShowOnFailure.activeSelf);
            // A failure replaces the error text and also shows the failure object.
            Assert.True(ConnectionError.TrySetFailure("refused"));
            Assert.StartsWith("Connection Failed\nrefused", errorView.Text.text);
            Assert.True(errorView.ShowOnFailure.activeSelf);

            exitView.BackToMainLoginButton.onClick.Invoke();
            exitView.ExitButton.onClick.Invoke();
            // One click on each button gives exactly one return to login and one quit request.
            Assert.Equal((1, 1), (((Project)(object)project).Returns, quits));
        }
        finally
        {
            // Later tests share Application and the injector, so the handler and container are
            // removed even when an assert fails.
            Application.wantsToQuit -= veto;
            ContainerInjector.RemoveContainer(container);
            UnityEngine.Object.DestroyImmediate(views);
        }
    }
}
