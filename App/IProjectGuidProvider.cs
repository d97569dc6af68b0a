/// <summary>
/// Gives the guid of the current project; null or empty when there is none.
/// </summary>
public interface IProjectGuidProvider
{
	string Value { get; }
}
