/// <summary>
/// Declares one call that makes an element update its colour.
/// </summary>
public interface IStyledElement
{
    void UpdateColor();
}
