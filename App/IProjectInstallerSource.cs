/*
 * Installs a project scene into the given installer.
 */
using UnityEngine;

public interface IProjectInstallerSource
{
    void InstallProjectScene(VBMonoInstaller installer);
}
