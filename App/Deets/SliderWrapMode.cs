/*
 * Names three slider wrap behaviours: clamped, unclamped and looping.
 */
namespace Deets
{
    public enum SliderWrapMode
    {
        Clamped,
        UnClamped,
        Looping
    }
}
