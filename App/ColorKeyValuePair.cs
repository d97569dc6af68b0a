/*
 * Serializable pairing of an ElevationColors key with a Unity Color.
 */
using System;
using UnityEngine;

[Serializable]
public struct ColorKeyValuePair
{
    public ElevationColors key;
    public Color value;
}
