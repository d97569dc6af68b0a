using Lorsania;

/// <summary>
/// The environment of this session: the saved choice, kept to PROD unless the Environments
/// feature is enabled.
/// </summary>
public class Environments : IEnvironments
{
	public UserEnvironment Current { get; }

	public Environments()
	{
		var environment = LocalPrefs.Enum<UserEnvironment>.Get("Environments.Current", UserEnvironment.PROD).Value;
		Features.Environments.Enforce(ref environment);
		Current = environment;
	}
}
