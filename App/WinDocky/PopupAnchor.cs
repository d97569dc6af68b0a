/*
 * Serialisable placement of a popup relative to its parent. The popup's pivot is set to pivot, and
 * both anchors collapse to anchor with zero offset, so the pivot point sits exactly at that spot.
 * A NaN in any component turns placement off.
 */
using System;
using UnityEngine;

namespace WinDocky
{
    [Serializable]
    public class PopupAnchor
    {
        [Tooltip("The location where the Popup Pivot should be relative to the Transform")]
        public Vector2 anchor = Vector2.zero;
        [Tooltip("The pivot point to give the popup window")]
        public Vector2 pivot = Vector2.up;

        public bool IsValid => !(float.IsNaN(anchor.x) || float.IsNaN(anchor.y) || float.IsNaN(pivot.x) || float.IsNaN(pivot.y));

        public T Instantiate<T>(T prefab, Transform parent) where T : MonoBehaviour
        {
            // The prefab is deactivated while cloning, so the copy starts inactive and is only
            // activated after Apply has positioned it; the prefab's own active state is restored
            // straight after.
            bool prefabActive = prefab.gameObject.activeSelf;
            prefab.gameObject.SetActive(false);
            T t = UnityEngine.Object.Instantiate(prefab, parent, false);
            prefab.gameObject.SetActive(prefabActive);
            Apply(t.GetComponent<RectTransform>());
            t.gameObject.SetActive(true);
            return t;
        }

        public void Apply(RectTransform popup)
        {
            if (!IsValid)
            {
                return;
            }

            popup.pivot = pivot;
            popup.anchorMin = anchor;
            popup.anchorMax = anchor;
            popup.anchoredPosition = default;
        }
    }
}
