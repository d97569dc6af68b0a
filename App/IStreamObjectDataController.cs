/// <summary>
/// Exposes one parameterless method that returns nothing and cannot be awaited.
/// </summary>
public interface IStreamObjectDataController
{
	void GetProjectsThenStartUpdates();
}
