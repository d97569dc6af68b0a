/// <summary>
/// Immutable label and value pair; importable models build lists of these to describe themselves.
/// </summary>
public class DisplayableInfo
{
    public string Attribute { get; private set; }
    public string Value { get; private set; }

    public DisplayableInfo(string attribute, string value)
    {
        Attribute = attribute;
        Value = value;
    }
}
