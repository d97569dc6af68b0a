/*
 * A tile item with a label, an icon, and click, delete and rename callbacks. SetItem sets all of
 * these at once, while the other methods update one part each.
 */
using System;
using UnityEngine;

public interface IBaseSelectableTileItem {
   void SetItem(string label, Texture2D icon, System.Action onClicked, Action onDelete, Action<string> onRename);
   void SetName(string label);
   void SetIcon(Texture2D icon);
   void SetInteractable(bool interactable);
}
