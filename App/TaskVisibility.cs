/*
 * Holds a task's visibility state: an observable disable flag and, for each project object, a set
 * of integers for its linked model instances.
 */
using System.Collections.Generic;

public class TaskVisibility : ITaskVisibility
{
    public EventfulValue<bool> Disable { get; } = new();

    public IDictionary<IProjectObjectCommon, HashSet<int>> ModelLinkedInstances { get; }
                                                                        = new Dictionary<IProjectObjectCommon, HashSet<int>>();
}
