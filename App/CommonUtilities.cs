/// <summary>
/// Small helpers shared by the loaders.
/// </summary>
public static class CommonUtilities
{
	/// <summary>
	/// Returns the value held in the field and clears the field, so a callback runs only once.
	/// </summary>
	public static T Nullify<T>(ref T field) where T : class
	{
		var value = field;
		field = null;
		return value;
	}
}
