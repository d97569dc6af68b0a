/*
 * Label around a field view with text and a background flag; Set takes a click callback with or
 * without new text, and SetField attaches the field.
 */
using UnityEngine.Events;

namespace Deets
{
    public interface ILabelledFieldView
    {
        bool ShowBackground { get; set; }
        string Text { get; set; }
        void Set(string text, UnityAction onClick);
        void Set(UnityAction onClick);
        void SetField(IFieldView field);
    }
}
