/// <summary>
/// Extra words a search matches an item by.
/// </summary>
public interface IHasTags
{
	string[] SearchTags { get; }
}
