namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// An entity without a source identity.
    /// </summary>
    public sealed class NoIdentifier : BaseIdentifier
    {
        public override string ToString() => string.Empty;
    }
}
