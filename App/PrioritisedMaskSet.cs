/*
 * Keeps one bool per instance for each integer priority and combines them into a single on/off
 * state per instance. Masks sit in a SortedDictionary and are combined in ascending priority. With
 * Override set, each mask overwrites the result, so the highest priority present wins; without it
 * the masks are ANDed. With no masks every instance is on. Mutators only set a dirty flag, and
 * GetOnInstances or IsOn recompute on demand.
 */
using System.Collections.Generic;

public class PrioritisedMaskSet : IPrioritisedMaskSet
{
    public readonly bool Override;
    public readonly int InstanceCount;

    private bool _instancesDirty;
    private bool[] _currentMask;
    /// <summary>
    /// Scratch buffer that SetInstancesOn reuses to build a mask without allocating.
    /// </summary>
    private bool[] _tempMask;

    private readonly List<int> Instances = new List<int>();
    private readonly SortedDictionary<int, bool[]> PrioritisedMasks = new SortedDictionary<int, bool[]>();

    public PrioritisedMaskSet(bool overrides, int instanceCount)
    {
        Override = overrides;
        InstanceCount = instanceCount;

        _instancesDirty = true;
        _currentMask = new bool[InstanceCount];
        _tempMask = new bool[InstanceCount];
    }

    /// <summary>
    /// Creating a new priority counts as a change even when every value already equals isOn, so the
    /// first SetOn(p, false) still returns true.
    /// </summary>
    public bool SetOn(int priority, bool isOn)
    {
        var hasChanged = false;

        if (!PrioritisedMasks.TryGetValue(priority, out var mask))
        {
            hasChanged = true;

            mask = new bool[InstanceCount];
            PrioritisedMasks.Add(priority, mask);
        }

        for (var i = 0; i < InstanceCount; i++)
        {
            hasChanged |= mask[i] != isOn;
            mask[i] = isOn;
        }

        _instancesDirty |= hasChanged;
        return hasChanged;
    }

    public bool SetInstancesOn(int priority, IReadOnlyList<int> instances, bool isOn)
    {
        var hasChanged = false;

        if (!PrioritisedMasks.TryGetValue(priority, out var mask))
        {
            hasChanged = true;

            mask = new bool[InstanceCount];
            PrioritisedMasks.Add(priority, mask);
        }

        // Every instance starts at the opposite of isOn and only the listed ones get isOn, so the
        // mask is replaced as a whole, not merged: listing [2] with isOn true turns off anything
        // else that was on at this priority. Listed ids must be below InstanceCount.
        for (var i = 0; i < InstanceCount; i++)
        {
            _tempMask[i] = !isOn;
        }

        for (var i = 0; i < instances.Count; i++)
        {
            _tempMask[instances[i]] = isOn;
        }

        for (var i = 0; i < InstanceCount; i++)
        {
            var value = _tempMask[i];
            hasChanged |= mask[i] != value;
            mask[i] = value;
        }

        _instancesDirty |= hasChanged;
        return hasChanged;
    }

    public bool Remove(int priority)
    {
        var hasChanged = PrioritisedMasks.Remove(priority);
        _instancesDirty |= hasChanged;
        return hasChanged;
    }

    public IReadOnlyList<int> GetAllInstances()
    {
        var allInstances = new List<int>(InstanceCount);
        for (var i = 0; i < InstanceCount; i++) { allInstances.Add(i); }
        return allInstances;
    }

    /// <summary>
    /// A priority with no mask reports every instance as on, as HasOnInstances does whenever
    /// InstanceCount is above zero.
    /// </summary>
    public IReadOnlyList<int> GetOnInstances(int priority)
    {
        var instances = new List<int>(InstanceCount);

        if (PrioritisedMasks.TryGetValue(priority, out var maskSet))
        {
            for (var i = 0; i < InstanceCount; i++)
            {
                if (maskSet[i])
                {
                    instances.Add(i);
                }
            }
        }
        else
        {
            for (var i = 0; i < InstanceCount; i++)
            {
                instances.Add(i);
            }
        }

        return instances;
    }

    public bool HasOnInstances(int priority)
    {
        if (PrioritisedMasks.TryGetValue(priority, out var maskSet))
        {
            for (var i = 0; i < InstanceCount; i++)
            {
                if (maskSet[i])
                {
                    return true;
                }
            }
        }
        else if (InstanceCount > 0)
        {
            return true;
        }

        return false;
    }

    public bool IsOn(int instanceID)
    {
        if (_instancesDirty)
        {
            RefreshOnInstances();
        }

        return _currentMask[instanceID];
    }

    public IReadOnlyList<int> GetOnInstances()
    {
        if (_instancesDirty)
        {
            RefreshOnInstances();
        }

        // Returns the internal list itself, which the next refresh clears and refills in place.
        return Instances;
    }


    private void RefreshOnInstances()
    {
        Instances.Clear();
        _instancesDirty = false;

        // Starting at true gives the all-on result when no masks exist and is the neutral start
        // for the AND case.
        for (var i = 0; i < InstanceCount; i++)
        {
            _currentMask[i] = true;
        }

        foreach (var mask in PrioritisedMasks.Values)
        {
            for (var i = 0; i < InstanceCount; i++)
            {
                if (Override)
                {
                    _currentMask[i] = mask[i];
                }
                else
                {
                    _currentMask[i] &= mask[i];
                }
            }
        }

        for (var i = 0; i < InstanceCount; i++)
        {
            if (_currentMask[i])
            {
                Instances.Add(i);
            }
        }
    }
}
