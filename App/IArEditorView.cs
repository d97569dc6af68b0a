/*
 * Docked AR view editor tab that raises rename, save, publish, ground selection and image target
 * download events. It also shows a name and a ground anchor error flag.
 */
using System;
using WinDocky;

public interface IArEditorView : IComponent, IHasTransform, IDeferCallsUntilEnabled {
	event Action<string> OnRename;
	event Action OnSaveClicked;
	event Action OnPublishClicked;
	event Action OnSelectGroundClicked;
	event Action OnDownloadImageTarget;

	TabContent TabContent { get; }

	void SetName(string name);
	void SetGroundAnchorError(bool isEnabled);
}
