/// <summary>
/// Deletes the selected Sequence items once the user confirms.
/// </summary>
public interface ISequenceDeleteController : IDeleteHandler<Sequence>
{
}
