/*
 * One skybox option, set up with a name, sprite and callback, which can be toggled on.
 */
using System;
using UnityEngine;

public interface ISkyboxViewItem
{
    void Initialize(string name, Sprite spriteImage, Action onToggledOn);

    void ToggleOn();
}
