/*
 * A colour picker popup that sets a colour and raises events on change and on close.
 */
using UnityEngine;

public interface IColourPickerView : IPopup {
   ColourPickerView.ColorUpdateEvent OnColorChange { get; }
   ColourPickerView.ColorUpdateEvent OnViewClosed { get; }
   void SetColor(Color color);
}
