/*
 * Non-animated style that adds a single colour to the base visualisation data.
 */
using Deets;
using UnityEngine;
using UnityEngine.Events;

public class NoneStyleData : BimLinksVisualisationStyleData
{
    public readonly EventfulValue<MixedValue<Color32>> Colour = new();
}
