/*
 * Drop zone that forwards Unity pointer-exit callbacks to its OnPointerExit event, which starts
 * with a no-op handler.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using WinDocky;

public class SceneDropZone : DropZone, ISceneDropZone, IPointerExitHandler
{
    void IPointerExitHandler.OnPointerExit(PointerEventData pointer)
    {
        OnPointerExit.Invoke(pointer);
    }

    public event Action<PointerEventData> OnPointerExit = _ => { };
}
