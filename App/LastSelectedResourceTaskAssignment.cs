/*
 * Tracks the most recently added selection item that yields a ResourceTaskAssignment proxy.
 */
using VALVIDEX.Controller;

public class LastSelectedResourceTaskAssignment : LastSelectedProxy<ResourceTaskAssignment>, ILastSelectedResourceTaskAssignment
{
    public LastSelectedResourceTaskAssignment(ISelection selection) : base(selection)
    {
    }
}
