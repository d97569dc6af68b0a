/// <summary>
/// A settable eventful value seen without its type argument.
/// </summary>
public interface IEventfulValue : IReadOnlyEventfulValue
{
	new object Value { get; set; }
}
