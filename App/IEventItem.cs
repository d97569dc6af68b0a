/// <summary>
/// An item listed by name (hubs, folders, versions, derivatives, scenes).
/// </summary>
public interface IEventItem
{
	string GetName();
}
