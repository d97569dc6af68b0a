/// <summary>
/// Routes dropped files to handlers registered by file extension.
/// </summary>
public interface IFileDragAndDrop {
	void RegisterHandler(IFileDragAndDropHandler handler, params string[] extensions);
	void RemoveHandler(IFileDragAndDropHandler handler);
}
