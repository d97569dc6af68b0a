/*
 * Adds scene-level bindings on top of the shared services: a per-scene coroutine runner, the main
 * camera, the event-sourcing API and conversion delegates for project object data, plus Forge and
 * terrain-cutting services.
 */
using VALVIDEX;
using VALVIDEX.Api;
using VALVIDEX.Api.Forge;
using VALVIDEX.Controller;
using TELSANIA.Resources;
using Zenject;
using Automation;
using TELSANIA;


public class ProjectSceneInstallerAll : VBSceneInstaller
{
    [Inject] protected IEventSourcingApiController EventSourcingApi;


    public override void InstallBindings()
    {
        base.InstallBindings();

        // A separate runner on this scene object, bound as ICoroutineRunner apart from the
        // IGlobalCoroutineRunner.
        var coroutines = gameObject.AddComponent<CoroutineRunner>();
        Container.Bind<ICoroutineRunner>().FromInstance(coroutines).AsSingle();

        // Camera.main is captured at install time and is null if no camera carries the MainCamera
        // tag.
        Container.Bind<UnityEngine.Camera>().FromInstance(UnityEngine.Camera.main).AsSingle();
        Container.Bind<IEventSourcingApi>().FromInstance(EventSourcingApi.CurrentOrTestAPI);
        Container.Bind<ProjectObjectDataController.AutomationToProjectObjectDataDelegate>().FromInstance(AutomationObjectData.CreateProjectObjectData);
        Container.Bind<ProjectObjectDataController.ProjectFileToProjectObjectDataDelegate>().FromInstance(ProjectFileObjectData.CreateProjectObjectData);

        BindNewInstance<ForgeApi>();
        BindNewInstance<TwoLeggedForgeApi>();
        BindNewInstance<TerrainCutting>();
        BindNewInstance<TerrainCuttingController>();
    }
}
