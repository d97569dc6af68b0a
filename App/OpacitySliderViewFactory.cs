/// <summary>
/// Popup factory that creates OpacitySliderView instances behind the IOpacitySliderView interface.
/// </summary>
public class OpacitySliderViewFactory : PopupFactory<IOpacitySliderView, OpacitySliderView>
{
}
