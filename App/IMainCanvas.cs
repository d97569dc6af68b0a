/// <summary>
/// Marks the main canvas.
/// </summary>
public interface IMainCanvas
{
}
