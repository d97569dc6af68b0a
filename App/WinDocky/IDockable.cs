using System;
using UnityEngine;

namespace WinDocky
{
    /// <summary>
    /// A node of the dock tree: a window, a group, a panel or a resize handle between two group
    /// children. Only windows and groups hold children; the others refuse them.
    /// </summary>
    public interface IDockable
    {
        RectTransform Transform { get; }

        /// <summary>
        /// The node holding this one; null for windows, floating ones included.
        /// </summary>
        IDockable Parent { get; }

        int ChildCount => 0;

        void AddChild(IPanelOrGroup child, int index) =>
            throw new NotSupportedException($"{GetType().Name} holds no panels");

        void RemoveChild(IPanelOrGroup child)
        {
        }

        string GetDetails() => $"{GetType().Name} '{Transform.name}' {Transform.rect}";
    }
}
