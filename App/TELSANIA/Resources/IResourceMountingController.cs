/*
 * Receives a chosen ResourceMountPoint through its single method.
 */
namespace TELSANIA.Resources
{
    public interface IResourceMountingController
    {
        void SetMountPoint(ResourceMountPoint mount);
    }
}
