/*
 * Declares a set of instance IDs switched on or off at integer priority levels. It can list all
 * instances, the instances that are on, or those on at one priority.
 */
using System.Collections.Generic;

public interface IPrioritisedMaskSet
{
    IReadOnlyList<int> GetAllInstances();

    IReadOnlyList<int> GetOnInstances();
    IReadOnlyList<int> GetOnInstances(int priority);

    bool HasOnInstances(int priority);

    bool IsOn(int instanceID);

    bool Remove(int priority);

    bool SetInstancesOn(int priority, IReadOnlyList<int> instances, bool isOn);

    bool SetOn(int priority, bool isOn);
}
