
/// <summary>
/// Selectable ground anchor exposing an observable position that starts as VbPosition.NaN until a
/// valid position is assigned.
/// </summary>
public interface IArGroundAnchor : ISelectable
{
    EventfulValue<VbPosition> Position { get; }
}

public class ArGroundAnchor : IArGroundAnchor
{
    public string SelectableName => "Ground Anchor";
    public string SelectableType => "XR";
    public EventfulValue<VbPosition> Position { get; } = new (VbPosition.NaN);
}
