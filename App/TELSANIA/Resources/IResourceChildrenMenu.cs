/*
 * Menu model exposing carrying used and carrying capacity as eventful mixed int values, plus an
 * eventful dictionary from string keys to lists of carried objects.
 */
using System.Collections.Generic;

namespace TELSANIA.Resources
{
    public interface IResourceChildrenMenu
    {
        EventfulValue<MixedValue<int>> CarryingUsed { get; }
        EventfulValue<MixedValue<int>> CarryingCapacity { get; }
        EventfulDictionary<string, List<object>> MountToCarrying { get; }
    }
}
