/*
 * Scene installer that raises SceneInstalled once its SceneContext has resolved and
 * SceneUninstalled when destroyed.
 */
using UnityEngine;
using Zenject;


[RequireComponent(typeof(SceneContext))]
public abstract class VBSceneInstaller : VBMonoInstaller
{
    [Inject]
    public readonly IVBInstallerEvents Events;


    public virtual void Awake()
    {
        SceneContext sceneContext = GetComponent<SceneContext>();
        if (sceneContext.HasResolved) {
            Events.SceneInstalled();
        } else {
            // Removing before adding keeps a repeated Awake from subscribing twice.
            sceneContext.PostResolve -= Events.SceneInstalled;
            sceneContext.PostResolve += Events.SceneInstalled;
        }
    }

    public override void OnDestroy()
    {
        // Unregisters the container before announcing the scene's teardown.
        base.OnDestroy();

        var sceneContext = GetComponent<SceneContext>();
        sceneContext.PostResolve -= Events.SceneInstalled;
        Events.SceneUninstalled();
    }
}
