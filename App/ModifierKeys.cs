/// <summary>
/// Bit flags, one per modifier, so combinations OR together: Control|Shift is 6.
/// </summary>
public enum ModifierKeys
{
    None = 0,
    Alt = 1 << 0,
    Control = 1 << 1,
    Shift = 1 << 2,
}
