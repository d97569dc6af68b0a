/*
 * Observable state for the children panel: carried count, mount-point count, and carried objects
 * grouped by mount-point name.
 */
using System.Collections.Generic;

namespace TELSANIA.Resources
{
    public class ResourceChildrenMenu : IResourceChildrenMenu
    {
        public EventfulValue<MixedValue<int>> CarryingUsed { get; } = new();
        public EventfulValue<MixedValue<int>> CarryingCapacity { get; } = new();
        public EventfulDictionary<string, List<object>> MountToCarrying { get; } = new();
    }
}
