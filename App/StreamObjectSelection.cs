/// <summary>
/// Typed StreamObject selection over a general selection, with no extra behaviour.
/// </summary>
public class StreamObjectSelection : TypedSelection<StreamObject>, IStreamedObjectSelection
{
    public StreamObjectSelection(ISelection selection) : base(selection)
    { }
}
