/// <summary>
/// Source of the held modifiers, which KeyInputManager reads once per OnUpdate.
/// </summary>
public interface IModifierKeys
{
    ModifierKeys Current { get; }
    bool Alt { get; }
    bool Control { get; }
    bool Shift { get; }
}
