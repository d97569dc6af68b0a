namespace Deets
{
    public partial class SliderData
    {
        public SliderData(EventfulValue<float> min, EventfulValue<float> max, EventfulValue<MixedValue<float>> value, EventfulValue<SliderWrapMode> wrap, EventfulValue<bool> wholeNumbers)
        {
            Min = min;
            Max = max;
            Value = value;
            Wrap = wrap;
            WholeNumbers = wholeNumbers;
            // Incoming values are kept in range (in Clamped mode) before they are stored.
            Value.OnValueChanging += EnforceRange;
        }
    }
}
