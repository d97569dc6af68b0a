/*
 * Handles deletes through registered handlers.
 */
using System.Collections.Generic;

public interface IDeleteManager {
	bool CanDelete(IInternalDeleteHandler handler);
	void Register(IInternalDeleteHandler handler);
	void Unregister(IInternalDeleteHandler handler);
	/// <summary>
	/// The delete dialog's outcome is passed to onDeleteConfirmed, which may be null.
	/// </summary>
	void ShowDeleteDialog(IInternalDeleteHandler handler, IEnumerable<ISelectable> selectedObjects, System.Action<bool> onDeleteConfirmed = null);
}
