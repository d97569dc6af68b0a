/// <summary>
/// Declares a view contract whose only operation is hiding the view.
/// </summary>
public interface ILicenseView
{
    void Hide();
}
