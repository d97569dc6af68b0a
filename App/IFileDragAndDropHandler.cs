/*
 * Handles the paths of dropped files and supplies display name, question and action text.
 */
using System.Collections.Generic;

public interface IFileDragAndDropHandler {
	string DisplayName { get; }

	string Question { get; }
	string Action { get; }

	void HandleDroppedFiles(List<string> filePaths);
}
