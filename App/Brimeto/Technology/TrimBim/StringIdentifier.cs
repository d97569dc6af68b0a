namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// An entity identified by a text id.
    /// </summary>
    public sealed class StringIdentifier : BaseIdentifier
    {
        public StringIdentifier(string stringValue)
        {
            StringValue = stringValue;
        }

        public string StringValue { get; }

        public override string ToString() => StringValue;
    }
}
