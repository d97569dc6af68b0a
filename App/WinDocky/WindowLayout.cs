/*
 * One window of a saved layout: its rect normalised against the parent area, plus the panel tree
 * of its single child, read with vertical orientation. A window with no child gives null and is
 * left out of the gathered layout.
 */
using System;
using UnityEngine;

namespace WinDocky
{
    [Serializable]
    public class WindowLayout
    {
        public SerializableRect NormalizedArea;
        public PanelLayout Panel;

        public static WindowLayout FromScene(Window window, Rect parentArea)
        {
            if (window.Child == null)
            {
                return null;
            }

            return new()
            {
                NormalizedArea = new(window.Transform.GetWorldRect().InverseLerp(parentArea)),
                Panel = PanelLayout.FromScene(window.Child, true),
            };
        }
    }
}
