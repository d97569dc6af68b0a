/*
 * Animated style whose vector, labelled "Direction", is not a position, since IsPosVector is
 * false.
 */
using Deets;

public class SwipeStyleData : AnimatedStyleData
{
    [DisplayName("")]
    public readonly EventfulValue<VectorFieldData> DirectionVector = new();

    public override string VectorLabel => "Direction";
    public override bool IsPosVector => false;
}
