/// <summary>
/// Pairs an entity id with one attribute value rendered as text.
/// </summary>
public struct EntityAttributeValue
{
    public int    EntityId;
    public string Value;

    public EntityAttributeValue(int entityId, string value)
    {
        EntityId = entityId;
        Value = value;
    }
}
