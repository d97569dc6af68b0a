/// <summary>
/// Exposes a single call that attempts a return to the menu.
/// </summary>
public interface IEventServiceMonitorController
{
	void AttemptReturnToMenu();
}
