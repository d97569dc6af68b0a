namespace Deets
{
    /// <summary>
    /// The view of a slider field.
    /// </summary>
    public interface ISliderFieldView : IFieldView<SliderData>
    {
    }
}
