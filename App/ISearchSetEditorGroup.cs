/*
 * A group of editable search items; adding an item returns it, and the group asks for additions
 * through an event.
 */
using System;
using UnityEngine;

public interface ISearchSetEditorGroup
{
    event Action<ISearchSetEditorGroup> OnAddItem;

    ISearchSetEditorItem AddItem(bool canEdit);

    void Clear();
    void RemoveItem(ISearchSetEditorItem item);
}
