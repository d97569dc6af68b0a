using UnityEngine;
using Zenject;

/// <summary>
/// Points to the installers relevant for the current scene/build.
/// </summary>
public abstract class ProjectSceneInstallerSource : MonoBehaviour, IProjectInstallerSource
{
    /// <summary> 
    /// Inject the installer from its prefab.
    /// </summary>
    public abstract void InstallProjectScene(VBMonoInstaller installer);
}
