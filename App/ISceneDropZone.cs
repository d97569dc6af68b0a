/*
 * A WinDocky drop zone that also reports when the pointer leaves.
 */
using System;
using UnityEngine.EventSystems;

public interface ISceneDropZone : WinDocky.IDropZone
{
    event Action<PointerEventData> OnPointerExit;
}
