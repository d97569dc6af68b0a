/// <summary>
/// Makes the frame between two key frames at t (0 = start, 1 = end).
/// </summary>
public interface IInterpolator<T> where T : KeyFrame
{
    T InterpolateFrames(T start, T end, double t);
}
