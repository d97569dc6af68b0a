/*
 * Animated style whose vector is a position labelled "Origin", held in OriginVector.
 */
using Deets;
using UnityEngine;
using UnityEngine.Events;

public class GrowStyleData : AnimatedStyleData
{
    [DisplayName("")]
    public readonly EventfulValue<VectorFieldData> OriginVector = new();

    public override string VectorLabel => "Origin";
    public override bool IsPosVector => true;
}
