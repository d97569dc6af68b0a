/*
 * A typed selection of resource instances, with a count, a membership test, a proxy enumeration,
 * and a way to select a resource while focusing its nearest task.
 */
using System.Collections;
using System.Collections.Generic;
using TELSANIA.Resources;

public interface IResourceInstanceSelection : ITypedSelection<ResourceInstance>
{
    int InstanceCount { get; }
    IEnumerable<ResourceInstance> GetProxyEnumerator();
    bool ContainsInstance(ResourceInstance resource);
    void SelectResourceAndFocusNearestTask(ProgrammeResource resource);
}
