/*
 * Skybox picker that adds a named item with a sprite and toggled-on callback, optionally as the
 * default.
 */
using System;
using UnityEngine;

public interface ISkyboxView
{
    void AddItem(string name, Sprite spriteImage, Action onToggledOn, bool isDefault = false);
}
