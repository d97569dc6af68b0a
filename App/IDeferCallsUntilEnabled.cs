/// <summary>
/// Component exposing a OnceOffAction through its CallWhenEnabled property.
/// </summary>
public interface IDeferCallsUntilEnabled : IComponent
{
    OnceOffAction CallWhenEnabled { get; }
}
