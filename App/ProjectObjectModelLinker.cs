/// <summary>
/// Visibility mask priorities of a project object's model linker.
/// </summary>
public static class ProjectObjectModelLinker
{
	/// <summary>
	/// The priority the user's own show and hide commands use (the selection visibility
	/// controller's); view states save and restore it.
	/// </summary>
	public const int VisibilityMaskForController = 1000;
}
