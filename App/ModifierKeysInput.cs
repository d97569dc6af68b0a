using UnityEngine;

/// <summary>
/// The modifier keys held now, read from Input; either key of a pair counts.
/// </summary>
public class ModifierKeysInput : IModifierKeys
{
    public bool Alt => Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.AltGr);
    public bool Control => Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
    public bool Shift => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

    public ModifierKeys Current =>
        (Alt ? ModifierKeys.Alt : ModifierKeys.None)
        | (Control ? ModifierKeys.Control : ModifierKeys.None)
        | (Shift ? ModifierKeys.Shift : ModifierKeys.None);
}
