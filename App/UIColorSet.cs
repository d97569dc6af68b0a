/*
 * A pair of colours for an element's normal and selected states. Default is white for both, so
 * selection shows no difference.
 */
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Bson;
using UnityEngine;

[Serializable]
public struct UIColorSet
{
    public Color normal;
    public Color selected;

    public Color GetColor(bool isSelected)
    {
        return isSelected ? selected : normal;
    }

    public static UIColorSet Default => new UIColorSet { normal = Color.white, selected = Color.white };
}
