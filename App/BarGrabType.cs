/// <summary>
/// Three grab positions valued 0 to 2: Min, Middle, Max.
/// </summary>
public enum BarGrabType
{
    Min = 0,
    Middle = 1,
    Max = 2,
}
