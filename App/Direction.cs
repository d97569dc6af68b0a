/// <summary>
/// Six axis-aligned directions, in three opposing pairs, starting with Forward.
/// </summary>
public enum Direction
{
    Forward,
    Backward,
    Up,
    Down,
    Right,
    Left,
}
