/*
 * Tests the Zenject dependency injection spine. The Build helper adds an installer to an inactive
 * GameObject, so setup can run before Awake. The project installer, with its ProjectContext, has
 * to exist before a scene installer, because the scene's Service gets its IClock through the
 * parent container. The tests share static state: Service.Built, Injector.Instance and the
 * container list in ContainerInjector. Dispose clears the injector so a failed test does not leak
 * into the next.
 */
using System;
using UnityEngine;
using Xunit;
using Zenject;

/// <summary>The program's DI spine: installers, scene events, InstallOnAwake, Injector.</summary>
public class DiSpineTests : IDisposable
{
    // A failed test leaves no injector behind for the next one.
    public void Dispose() => (Injector.Instance as IDisposable)?.Dispose();

    public interface IClock { }
    public class Clock : IClock { }
    public interface IView { }
    public class View : MonoBehaviour, IView { }

    /// <summary>
    /// Counts its constructions in the static Built field, so a test can tell whether it was built
    /// during install or on resolve. Disposed shows whether the owning container disposed it.
    /// </summary>
    public class Service : IDisposable
    {
        /// <summary>
        /// Static and shared across tests, so each test sets it to zero just before the install it
        /// measures.
        /// </summary>
        public static int Built;
        public readonly IClock Clock;
        public bool Disposed;
        public Service(IClock clock) { Clock = clock; Built++; }
        public void Dispose() => Disposed = true;
    }

    public class ProjectInstaller : VBMonoInstaller
    {
        /// <summary>
        /// One instance per installer, bound as IClock, so a test can use Assert.Same to prove the
        /// scene's Service got this exact object from the parent.
        /// </summary>
        public readonly Clock Clock = new Clock();
        public override void InstallBindings()
        {
            base.InstallBindings();
            BindFromInstance<IClock>(Clock);
            BindNewInstance<VBInstallerEvents>();
        }
    }

    public class SceneInstaller : VBSceneInstaller
    {
        public override void InstallBindings()
        {
            base.InstallBindings();
            BindNewInstance<Service>();
            BindFromComponent<IView>();
        }
    }

    public class ServiceInstaller : VBMonoInstaller
    {
        public override void InstallBindings()
        {
            base.InstallBindings();
            BindNewInstance<Service>();
        }
    }

    /// <summary>
    /// AddComponent on an inactive object does not run Awake yet. beforeActivation can add or
    /// configure components, and SetActive(true) then wakes them all together. For example, the
    /// project installer gets its ProjectContext before either one awakes.
    /// </summary>
    static T Build<T>(Action<T> beforeActivation = null) where T : Component
    {
        var gameObject = new GameObject(typeof(T).Name);
        gameObject.SetActive(false);
        var component = gameObject.AddComponent<T>();
        beforeActivation?.Invoke(component);
        gameObject.SetActive(true);
        return component;
    }

    [Fact]
    public void SceneInstallerBindsServicesBuiltDuringInstallAndResolvedThroughItsParent()
    {
        var project = Build<ProjectInstaller>(p => p.gameObject.AddComponent<ProjectContext>());
        var view = new GameObject("view").AddComponent<View>();
        // Reset right before the scene install, so a count of 1 means exactly one Service was
        // built by that install.
        Service.Built = 0;
        var scene = Build<SceneInstaller>();

        Assert.Equal(1, Service.Built);
        var service = Injector.Resolve<Service>();
        Assert.Same(project.Clock, service.Clock);
        Assert.Same(view, Injector.Resolve<IView>());
        // Still 1 after Resolve, so resolving returned the instance built at install instead of
        // making a new one.
        Assert.Equal(1, Service.Built);

        UnityEngine.Object.DestroyImmediate(scene.gameObject);
        UnityEngine.Object.DestroyImmediate(view.gameObject);
        UnityEngine.Object.DestroyImmediate(project.gameObject);
        // Only after the scene, the view and the project are all destroyed does the test expect no
        // injector to remain.
        Assert.Null(Injector.Instance);
    }

    [Fact]
    public void SceneInstallerRaisesSceneInstalledOnceAndSceneUninstalledAfterLeavingTheInjector()
    {
        var project = Build<ProjectInstaller>(p => p.gameObject.AddComponent<ProjectContext>());
        var events = Injector.Resolve<IVBInstallerEvents>();
        int installed = 0;
        DiContainer lastOnUninstall = null;
        events.OnSceneInstalled += () => installed++;
        // Records which container was newest at the moment the event fires. The assert below
        // expects the project's container, which means the scene's container is already gone when
        // OnSceneUninstalled is raised.
        events.OnSceneUninstalled += () => lastOnUninstall = ContainerInjector.LastContainer;

        // Awake after the scene resolved.
        var resolved = Build<SceneInstaller>();
        Assert.Equal(1, installed);
        UnityEngine.Object.DestroyImmediate(resolved.gameObject);
        Assert.Same(project.GetComponent<ProjectContext>().Container, lastOnUninstall);

        // Awake before the scene resolved.
        var late = Build<SceneInstaller>(s => {
            var context = s.GetComponent<SceneContext>();
            // With autoRun off, Install runs inside Awake but Resolve does not. OnSceneInstalled
            // stays at 1 until Resolve is called by hand.
            context.autoRun = false;
            context.Install();
        });
        Assert.Equal(1, installed);
        late.GetComponent<SceneContext>().Resolve();
        Assert.Equal(2, installed);

        UnityEngine.Object.DestroyImmediate(late.gameObject);
        UnityEngine.Object.DestroyImmediate(project.gameObject);
    }

    [Fact]
    public void InstallOnAwakeBuildsFromTheNewestContainerAndCleansUpChildrenThatNeverWoke()
    {
        var parent = new DiContainer();
        parent.Bind<IClock>().FromInstance(new Clock());
        // Registered by hand, so the test must remove it at the end.
        ContainerInjector.AddContainer(parent);

        var root = new GameObject("root");
        root.SetActive(false);
        var context = root.AddComponent<InstallOnAwake>();
        root.AddComponent<ServiceInstaller>();
        var child = new GameObject("child");
        child.transform.SetParent(root.transform);
        child.SetActive(false);
        var childContext = child.AddComponent<InstallOnAwake>();
        child.AddComponent<ServiceInstaller>();
        // The child stays inactive itself, so its Awake never runs. The test still expects the
        // child's container to be created and parented to the root's.
        root.SetActive(true);

        Assert.Same(parent, context.Container.ParentContainer);
        Assert.Same(context.Container, childContext.Container.ParentContainer);
        Assert.False(childContext.DidAwake);
        var childService = Injector.Resolve<Service>();
        // Resolving through the child's container makes it the newest one.
        Assert.Same(childContext.Container, ContainerInjector.LastContainer);

        UnityEngine.Object.DestroyImmediate(root);
        // Destroying the root is expected to dispose the never-woken child's Service and to fall
        // back to the parent as the newest container.
        Assert.True(childService.Disposed);
        Assert.Same(parent, ContainerInjector.LastContainer);
        ContainerInjector.RemoveContainer(parent);
    }
}
