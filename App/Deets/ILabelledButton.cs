/*
 * Button with text, an interactable flag and a click event; Set takes a label and a callback, and
 * Click can be called from code.
 */
using UnityEngine.Events;

namespace Deets
{
    public interface ILabelledButton
    {
        event UnityAction OnClick;
        bool IsInteractable { get; set; }
        string Text { get; set; }
        ILabelledButton Set(string label, UnityAction onClick);
        void Click();
    }
}
