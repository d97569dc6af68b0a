/// <summary>
/// Scene installer that adds an OfflineTestingController binding after the base bindings.
/// </summary>
public class TestingSceneInstaller : VBSceneInstaller
{
	public override void InstallBindings()
	{
		base.InstallBindings();
		BindFromComponent<OfflineTestingController>();
	}
}
