/*
 * Relays scene installation and teardown to subscribers; raising either event with no subscribers
 * does nothing.
 */
using System;
using Zenject;


public class VBInstallerEvents : IVBInstallerEvents
{
    public event Action OnSceneInstalled;
    public event Action OnSceneUninstalled;


    public void SceneInstalled()
    {
        OnSceneInstalled?.Invoke();
    }

    public void SceneUninstalled()
    {
        OnSceneUninstalled?.Invoke();
    }
}
