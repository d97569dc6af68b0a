/*
 * Animated style whose vector is a position labelled "Offset", held in OffsetVector.
 */
using Deets;

public class MoveStyleData : AnimatedStyleData
{
    [DisplayName("")]
    public readonly EventfulValue<VectorFieldData> OffsetVector = new();

    public override string VectorLabel => "Offset";
    public override bool IsPosVector => true;
}
