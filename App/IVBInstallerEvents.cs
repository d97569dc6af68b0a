/*
 * Declares scene installed and uninstalled events, with a matching method for each.
 */
using System;

public interface IVBInstallerEvents
{
    event Action OnSceneInstalled;
    event Action OnSceneUninstalled;

    void SceneInstalled();
    void SceneUninstalled();
}
