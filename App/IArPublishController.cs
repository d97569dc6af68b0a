/// <summary>
/// Starts publishing an AR view using the given publish settings.
/// </summary>
public interface IArPublishController
{
	void StartPublish(ArPublishSettings publishSettings, ArView arView);
}
