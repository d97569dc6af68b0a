/// <summary>
/// Holds one shared string constant, a bucket key, for other code to use.
/// </summary>
public static class AutomationConstants
{
    public const string IfcBucketKey = "vb_grasshopper_ifcs";
}
