/// <summary>
/// Contract for a named, positioned marker with change events, cloning and equality; the default
/// SelectableName returns Name.
/// </summary>
public interface ILocationMarker : ISelectable
{
    string Name { get; set; }
    VbTransform Transform { get; set; }

    event System.Action<string> OnNameChanged;
    event System.Action<VbTransform> OnTransformChanged;

    ILocationMarker Clone();
    bool Equals(ILocationMarker other);

    string ISelectable.SelectableName
    {
        get => Name;
    }
}
