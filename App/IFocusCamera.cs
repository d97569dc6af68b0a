/*
 * Focuses the camera on the selection, optionally at a given frame size, and reports the bounds
 * through OnFocus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IFocusCamera {
   event Action<Bounds> OnFocus;

   /// <summary>
   /// Registers coroutine factories tied to focusing, and RemoveBeforeFocus takes them back.
   /// </summary>
   void AddBeforeFocus(Func<IEnumerator> getBeforeFocus);
   void RemoveBeforeFocus(System.Func<System.Collections.IEnumerator> getBeforeFocus);
   void FocusSelectedObject();
   void FocusSelectedObject(float cameraFrameSize);
}
