/*
 * Project scene source that adds new SunController and SunSettings bindings to the installer it is
 * given.
 */
using VALVIDEX;

public class ProjectSceneSourceInstallerPro : ProjectSceneInstallerSource
{
	public override void InstallProjectScene(VBMonoInstaller installer)
	{
		BindSunSettings(installer);
	}

	void BindSunSettings(VBMonoInstaller installer)
	{
		installer.BindNewInstance<SunController>();
		installer.BindNewInstance<SunSettings>();
	}
}
