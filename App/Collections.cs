/// <summary>
/// Small helpers for building collections.
/// </summary>
public static class Collections
{
	/// <summary>
	/// A one-item array holding the item.
	/// </summary>
	public static T[] WrapInArray<T>(T item) => new[] { item };
}
