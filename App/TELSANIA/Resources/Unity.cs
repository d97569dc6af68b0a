/*
 * Lets a ProgrammeResource copy from a LinkedResource's resource data and programme resource.
 */
namespace TELSANIA.Resources
{
    public static class Unity
    {
        public static void CopyFrom(this ProgrammeResource resource, LinkedResource from)
        {
            resource.CopyFrom(from.ResourceData, from.ProgrammeResource);
        }
    }
}
