/// <summary>
/// A popup for choosing a folder location, opened with Show.
/// </summary>
public interface IFolderLocationPopup {
	void Show();
}
