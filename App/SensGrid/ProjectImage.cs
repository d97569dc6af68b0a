namespace SensGrid
{
    /// <summary>
    /// An image attached to a project; kept as the service sends it.
    /// </summary>
    public class ProjectImage
    {
    }
}
