/*
 * Opens a popup window for each PopupContent and keeps a registry of open content by ID. Each new
 * window's sorting order is raised by two for every window already open. Closing a window shifts
 * every higher window down by two, so orders stay packed two apart. Listeners hear every open with
 * true and every close with false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WinDocky
{
    [DefaultExecutionOrder(-10000)]
    public class PopupManager : MonoBehaviour
    {
        public static PopupManager Instance { get; private set; }
        [field: SerializeField] public PopupWindow WindowPrefab { get; private set; }
        [field: SerializeField] public Transform WindowParent { get; private set; }

        public int OpenWindowCount { get; private set; }
        public event Action<PopupContent, bool> OnInstanceCreatedOrDestroyed = (a, b) => { };

        public readonly Dictionary<string, PopupContent> IdToInstance = new();

        protected virtual void Awake()
        {
            Instance = this;
        }

        protected virtual void OnDestroy()
        {
            Instance = null;
        }

        public void OpenWindow(PopupContent content)
        {
            // Registering by ID replaces any earlier content with the same ID.
            IdToInstance[content.ID] = content;

            // Uses the content's own window prefab when set, otherwise the default one; the window
            // is created under the content's parent.
            PopupWindow preset = content.CustomWindow ? content.CustomWindow : WindowPrefab;
            PopupWindow window = Instantiate(preset, content.Transform.parent);
            window.Content = content;
            // Example: with two windows open and a prefab order of 10, the third window gets 14.
            window.SortingOrder += OpenWindowCount * 2;
            OpenWindowCount++;

            OnInstanceCreatedOrDestroyed(content, true);
        }

        public void OnCloseWindow(PopupContent content)
        {
            // Example: windows at 10, 12 and 14; closing the one at 12 moves 14 down to 12.
            int closingSortingOrder = content.Window.SortingOrder;
            foreach (PopupContent active in IdToInstance.Values)
            {
                if (active.Window.SortingOrder > closingSortingOrder)
                {
                    active.Window.SortingOrder -= 2;
                }
            }

            OpenWindowCount--;
            IdToInstance.Remove(content.ID);

            OnInstanceCreatedOrDestroyed(content, false);
        }

        /// <summary>
        /// Subscribes the action, and if that ID is already open calls it once right away with
        /// true, so a late subscriber still learns of a window that opened earlier.
        /// </summary>
        public void RegisterOnInstanceCreatedOrDestroyedAndTryInvoke(string id, Action<PopupContent, bool> action)
        {
            OnInstanceCreatedOrDestroyed += action;

            if (IdToInstance.TryGetValue(id, out PopupContent instance))
            {
                action(instance, true);
            }
        }
    }
}
