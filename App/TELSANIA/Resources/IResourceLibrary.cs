namespace TELSANIA.Resources
{
    /// <summary>
    /// The cloud library of resource models.
    /// </summary>
    public interface IResourceLibrary : ICloudModelLibrary<ResourceData>
    {
    }
}
