/*
 * Wraps a Toggle with a main colour, a read-only on state, and a setter that skips notification.
 */
using UnityEngine;
using UnityEngine.UI;

public interface IToggleColourHelper
{
    Toggle Toggle { get; }
    Color MainColour { get; set; }
    void SetIsOnWithoutNotify(bool isOn);
    bool IsOn { get; }
}
