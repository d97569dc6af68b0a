/*
 * A delete handler with a priority.
 */
using System.Collections.Generic;

public interface IInternalDeleteHandler {
   DeletePriority Priority { get; }

   IEnumerable<ISelectable> GetSelectedItems();
   /// <summary>
   /// Filters unfiltered items and reports whether any fit.
   /// </summary>
   bool TryGetFilteredItems(IEnumerable<ISelectable> unfilteredItems, out IEnumerable<ISelectable> filteredItems);
   /// <summary>
   /// Configures the delete dialog for the selected items and receives a shared didDelete
   /// reference.
   /// </summary>
   void ConfigureDialog(IUserInputView dialog, IEnumerable<ISelectable> selectedItems, Reference<bool> didDelete);
   void PerformDelete(IEnumerable<ISelectable> selectedItems);
}
