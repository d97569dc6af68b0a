/// <summary>
/// Holds the shape tool's selected point indices and face indices, and applies clicks to them. A
/// point click clears the faces and a face click clears the points, so after Set only one kind is
/// selected; the bottom and top faces are kept apart from side faces. The last clicked type and
/// index are remembered as an anchor, so a range click selects every index between it and the new
/// one.
/// </summary>
public class ShapeToolSelection : IShapeToolSelection
{
    /// <summary>
    /// Face indices 0 and 1 are the caps, and side faces follow them.
    /// </summary>
    public const int BottomIndex = 0;
    public const int TopIndex = 1;

    public EventfulHashSet<int> Points { get; } = new();
    public EventfulHashSet<int> Faces { get; } = new();

    private ShapeToolRaycastHit.TargetType _lastTargetType;
    /// <summary>
    /// -1 means there is no anchor for a range selection.
    /// </summary>
    private int _lastIndex = -1;

    public bool IsTopOrBottomFace(int index)
    {
        return index == BottomIndex || index == TopIndex;
    }

    public void Set(ShapeToolRaycastHit hit, SelectionType selectionType)
    {
        Set(hit.type, hit.index, selectionType);
    }

    public void Set(ShapeToolRaycastHit.TargetType targetType, int index, SelectionType selectionType)
    {
        switch (targetType)
        {
            case ShapeToolRaycastHit.TargetType.Point:
                Faces.Clear();
                ApplySelection(Points, index, selectionType, targetType);
                break;

            case ShapeToolRaycastHit.TargetType.Face:
                Points.Clear();
                if (IsTopOrBottomFace(index))
                {
                    // A cap is never combined with another face: all other faces are dropped, and
                    // the anchor is cleared so a range cannot spread from a cap.
                    Faces.RemoveWhere(value => value != index);
                    _lastIndex = -1;
                }
                else if (Faces.Contains(BottomIndex) || Faces.Contains(TopIndex))
                {
                    // Clicking a side face while a cap is selected clears the cap and starts a new
                    // selection.
                    Faces.Clear();
                    _lastIndex = -1;
                }
                else if (IsTopOrBottomFace(_lastIndex))
                {
                    // A previous cap click is not a valid anchor for a side-face range.
                    _lastIndex = -1;
                }

                ApplySelection(Faces, index, selectionType, targetType);
                break;

            default:
                Clear();
                break;
        }
        _lastTargetType = targetType;
        // The clicked element becomes the next range anchor.
        _lastIndex = index;
    }

    private void ApplySelection(EventfulHashSet<int> selected, int index, SelectionType selectionType, ShapeToolRaycastHit.TargetType targetType)
    {
        // A range needs an anchor of the same target type. With anchor 2 and a click on 5, the
        // selection type is applied to 2, 3, 4 and 5 in turn.
        if(_lastIndex >= 0 && _lastTargetType == targetType && selectionType.IsRange())
        {
            GetTargetRange(index, out var min, out var max);
            for (int i = min; i <= max; i++)
            {
                selected.ApplySelection(selectionType, i);
            }
        }
        else
        {
            selected.ApplySelection(selectionType, index);
        }
    }

    private void GetTargetRange(int index, out int min, out int max)
    {
        if(index < _lastIndex)
        {
            min = index;
            max = _lastIndex;
        }
        else
        {
            min = _lastIndex;
            max = index;
        }
    }

    public void Clear()
    {
        Points.Clear();
        Faces.Clear();
        _lastTargetType = ShapeToolRaycastHit.TargetType.None;
        _lastIndex = -1;
    }
}
