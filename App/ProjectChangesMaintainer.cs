/// <summary>
/// Version numbers stamped on event data whose layout has changed over time.
/// </summary>
public static class ProjectChangesMaintainer
{
	public const int V4 = 4;
}
