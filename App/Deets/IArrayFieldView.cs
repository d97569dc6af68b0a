/*
 * Field view over a list of text item views with a placeholder. Items are added from text and
 * removed by view reference. Set takes the placeholder and an input content type that defaults to
 * Standard.
 */
using System.Collections.Generic;

namespace Deets
{
    public interface IArrayFieldView : IFieldView
    {
        string Placeholder { get; }
        List<ArrayItemView> Items { get; }
        ArrayItemView AddItem(string text);
        void RemoveItem(ArrayItemView item);
        IArrayFieldView Set(
            string placeholder, 
            TMPro.TMP_InputField.ContentType contentType = TMPro.TMP_InputField.ContentType.Standard);
    }
}
