/*
 * Button field whose value is a NamedAction; Set takes either that value or text plus a click
 * callback.
 */
using UnityEngine.Events;

namespace Deets
{
    public interface IButtonFieldView : IFieldView<NamedAction>
    {
        event UnityAction OnClick;
        string Text { get; set; }
        IButtonFieldView Set(NamedAction data);
        IButtonFieldView Set(string buttonText, UnityAction onClick);
    }
}
