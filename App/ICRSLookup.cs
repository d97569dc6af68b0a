/*
 * A popup for searching coordinate reference systems that reports query changes, lists items with
 * a selection callback, and shows a results message.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

public interface ICRSLookup : IPopup {
   void InitiateView(Action<string> OnQueryChanged, string defaultQuery);
   void SetItems(List<CRSItemData> items, Action<CRSItemData> onItemSelected);
   void SetResultsMessage(string message);
   void ClearAllItems();
}
