/*
 * Exposes a disable flag and the model-linked instance IDs for each project object.
 */
using System.Collections.Generic;

public interface ITaskVisibility
{
    EventfulValue<bool> Disable { get; }

    IDictionary<IProjectObjectCommon, HashSet<int>> ModelLinkedInstances { get; }
}
