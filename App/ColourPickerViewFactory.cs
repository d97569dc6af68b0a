/*
 * Specialises PopupFactory for IColourPickerView and ColourPickerView, adding no behaviour of its
 * own.
 */
using Lorsania;

public class ColourPickerViewFactory : PopupFactory<IColourPickerView, ColourPickerView> {
    public ColourPickerViewFactory() {
    }
}
