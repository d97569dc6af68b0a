/// <summary>
/// A developer console whose visibility can be read and set.
/// </summary>
public interface IDevConsoleView {
	bool IsVisible { get; }
	void SetVisible(bool show);
}
