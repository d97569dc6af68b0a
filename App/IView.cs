/// <summary>
/// A popup view that can also be shown at the mouse position.
/// </summary>
public interface IView : IPopupView
{
    void ShowAtMousePosition();
}
