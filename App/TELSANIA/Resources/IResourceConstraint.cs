/*
 * Declares a resource constraint with a single Apply step.
 */
namespace TELSANIA.Resources
{
    public interface IResourceConstraint
    {
        void Apply();
    }
}
